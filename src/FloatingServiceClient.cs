/*
 * Forwards each license-server request unchanged through one WCF channel built from the caller's
 * binding and address, returning the service's reply as-is.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using Valdetra.Common;

internal class FloatingServiceClient : ClientBase<IFloatingService>, IFloatingService
{
	/// <summary>
	/// The binding and address alone choose the transport and the target server.
	/// </summary>
	public FloatingServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
	{
	}

	public object[] ActivateNode(string data)
	{
		return base.Channel.ActivateNode(data);
	}

	public string GetFeatures()
	{
		return base.Channel.GetFeatures();
	}

	public object[] ReleaseNode(string data)
	{
		return base.Channel.ReleaseNode(data);
	}

	public object[] BorrowLicense(string data)
	{
		return base.Channel.BorrowLicense(data);
	}

	public object[] ReturnLicense(string data)
	{
		return base.Channel.ReturnLicense(data);
	}

	/// <summary>
	/// This call returns nothing, so a rejection can only reach the caller as an exception.
	/// </summary>
	public void ValidateConnection(string data)
	{
		base.Channel.ValidateConnection(data);
	}

	public object[] ValidateLicense(string data)
	{
		return base.Channel.ValidateLicense(data);
	}

	public string TestConnection()
	{
		return base.Channel.TestConnection();
	}
}
