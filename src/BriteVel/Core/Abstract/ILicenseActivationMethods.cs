/*
 * Internal contract that exposes the list of activation methods a validator offers.
 */
using BriteVel.Core.Methods;
using System.Collections.Generic;

namespace BriteVel.Core.Abstract
{
    internal interface ILicenseActivationMethods
    {
        List<ActivationMethod> Methods { get; }
    }
}
