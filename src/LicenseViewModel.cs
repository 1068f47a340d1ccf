/*
 * A license view model for floating licenses. The constructor takes the check-out length from
 * Validator and wires the activate and return commands, and OnDeactivated refreshes the evaluation
 * day counts and queues two messages. Returning a license runs the check-in through RunAsync. When
 * that reports true, Validator is reset to not licensed and the event bus is asked to show the
 * offline view.
 */
using System;
using Softree.Common.Events;
using Softree.Common.Helpers;
using BriteVel.Core;
using BriteVel.Core.Validators;

internal class LicenseViewModel : LicenseViewModelBase2
{
	int numEvaluationDays;

	int evaluationRemainingDays;

	int checkOutLength;

	RelayCommand returnLicenseCommand;

	bool isConnected;

	public int NumEvaluationDays {
		get {
			return this.numEvaluationDays;
		}
		set {
			this.numEvaluationDays = value;
		}
	}

	public int EvaluationRemainingDays {
		get {
			return this.evaluationRemainingDays;
		}
		set {
			this.evaluationRemainingDays = value;
		}
	}

	public int CheckOutLength {
		get {
			return this.checkOutLength;
		}
		set {
			this.checkOutLength = value;
		}
	}

	public RelayCommand ReturnLicenseCommand {
		get {
			return this.returnLicenseCommand;
		}
		set {
			this.returnLicenseCommand = value;
		}
	}

	public sealed override bool IsConnected {
		get {
			return this.isConnected;
		}
		protected set {
			this.isConnected = value;
		}
	}

	public LicenseViewModel ()
	{
		this.IsConnected = false;
		// This is read only once, here, so later changes to the validator's value are not
		// reflected.
		this.CheckOutLength = this.Validator.CheckOutLength;
		this.ActivateCommand = new RelayCommand (new Action<object> (this.RequestActivationView));
		this.ReturnLicenseCommand = new RelayCommand (new Action<object> (this.ReturnLicense));
	}

	public override void OnDeactivated ()
	{
		this.NumEvaluationDays = this.Validator.NumEvaluationDays;
		// This keeps the total at least 1, so a validator value of 0 or -3 shows as 1. The
		// remaining days are not clamped.
		if (this.NumEvaluationDays < 1) {
			this.NumEvaluationDays = 1;
		}
		this.EvaluationRemainingDays = this.Validator.EvaluationRemainingDays;
		this.AddMessage (StringTable.GetString (38483));
		this.AddMessage (StringTable.GetString (38523));
	}

	async void ReturnLicense (object parameter)
	{
		bool returned = await this.RunAsync (new Action (this.CheckInFloatingLicense));
		if (returned) {
			// The type is set before Initialize, so the validator re-initializes as unlicensed
			// before the view switches.
			this.Validator.DesiredLicenseType = LicenseTypes.NotLicensed;
			this.Validator.Initialize ();
			EventAggregator eventBus = this.EventBus;
			ViewChangeMessage message = new ViewChangeMessage ();
			message.ViewType = typeof(OfflineLicenseState);
			eventBus.SendMessage<ViewChangeMessage> (message, null);
		}
	}

	protected override void ExecuteActivation (object parameter)
	{
		// Initialize runs only on an actual change, so activating while already Floating skips
		// re-initialization.
		if (this.Validator.DesiredLicenseType != LicenseTypes.Floating) {
			this.Validator.DesiredLicenseType = LicenseTypes.Floating;
			this.Validator.Initialize ();
		}
		base.ExecuteActivation (parameter);
	}

	void CheckInFloatingLicense ()
	{
		FloatingLicenseValidator floatingLicenseValidator = this.Validator.FloatingValidator;
		floatingLicenseValidator.InitFloatingLicense ();
		bool flag = floatingLicenseValidator.TryCheckIn ();
		// Reset follows only a successful check-in. On failure the validator's state is left as it
		// is.
		if (flag) {
			floatingLicenseValidator.Reset ();
		}
	}
}
