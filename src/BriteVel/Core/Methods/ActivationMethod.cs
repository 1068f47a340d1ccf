/*
 * Lists the license activation choices and decides which activation view each one shows. Each
 * concrete method supplies a license type, display text, an image path and whether it is
 * selectable, and overrides InitView to pick a view. The base constructor takes the event
 * aggregator and view manager from ServiceFactory and binds ActionCommand. Running that command
 * broadcasts an ActivationViewRefreshEvent carrying the concrete method's runtime type. The trial,
 * network, cloud and offline methods read the shared BaseValdetraLicenseValidator service to
 * choose between activation, evaluation, expired and active-license views.
 */
using System;
using System.Windows;
using QlmLicenseLib;
using Valdetra.Common.Events;
using Valdetra.Common.Helpers;
using Valdetra.Common.Properties;
using Valdetra.Common.Services;
using BriteVel.Core.Validators;
using BriteVel.Events;
using BriteVel.Services;
using BriteVel.Views;

namespace BriteVel.Core.Methods
{
    abstract class ActivationMethod
    {
        #region "Properties"

        protected readonly EventAggregator EventAggregator;
        protected readonly ViewManagerService ViewManager;
        protected Action<bool> ActivationAction;
        protected LicenseValidator LicenseValidator;
        /// <summary>
        /// Set only through InitView&lt;T&gt;, so it stays null until the concrete InitView
        /// override has run.
        /// </summary>
        internal ActivationViewBase View { get; set; }

        public abstract LicenseTypes LicenseType { get; }



        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string ImageUrl { get; }

        /// <summary>
        /// Among the methods here only OfflineActivationMethod returns false.
        /// </summary>
        public abstract bool IsSelectable { get; }
        public RelayCommand ActionCommand { get; }
        #endregion

        #region "Constructor"

        protected ActivationMethod()
        {
            EventAggregator = ServiceFactory.Get<EventAggregator>();
            ViewManager = ServiceFactory.Get<ViewManagerService>();

            // The command parameter passed to OnAction is ignored, so every invocation sends the
            // same message.
            ActionCommand = new RelayCommand(OnAction);
        }

        #endregion

        #region "Methods"

        public abstract void InitView();

        internal void InitView<T>() where T : ActivationViewBase
        {
            // The as-cast swaps the view only when it is missing or not a T (or subclass of T).
            // For example, a held TrialEvaluationView is kept by InitView<TrialEvaluationView>()
            // but replaced by InitView<TrialExpiredView>(), so repeated calls with the same T
            // reuse one instance.
            if (View == null || View as T == null)
            {
                View = ViewManager.GetView<T>();
            }
        }
        #endregion

        #region "Event handlers"

        void OnAction(object obj)
        {
            // GetType() yields the concrete subclass, such as CloudActivationMethod, so receivers
            // know which method was picked. The null-conditional skips sending when
            // EventAggregator is null.
            EventAggregator?.SendMessage(new ActivationViewRefreshEvent() { ChangeToActivationType = GetType() });
        }

        #endregion

        /// <summary>
        /// Makes Description the text produced wherever the method is turned into a string.
        /// </summary>
        public override string ToString() => Description;
    }

    internal class OfflineActivationMethod : ActivationMethod
    {
        public override LicenseTypes LicenseType => LicenseTypes.Offline;
        public override string Name => Resources.Offline;
        public override string Description => Resources.Offline;
        public override string ImageUrl => "/Valdetra.Common;component/Resources/Trial.png";

        public override bool IsSelectable => false;   // only selectable through trial methods

        public override void InitView()
        {
            // Only expiry is tested here; IsEvaluation is not consulted, unlike the offline branch
            // of NetworkActivationMethod.
            if (ServiceFactory.Get<BaseValdetraLicenseValidator>().EvaluationExpired)
            {
                InitView<OfflineExpiredView>();
            }
            else
            {
                InitView<OfflineEvaluationView>();
            }
        }
    }

    internal class TrialActivationMethod : ActivationMethod
    {
        public override string Name => Resources.TrialLicenseName;
        public override string Description => Resources.TrialLicenseDescription;
        public override string ImageUrl => "/Valdetra.Common;component/Resources/Trial.png";
        public override LicenseTypes LicenseType => LicenseTypes.Trial;

        public override bool IsSelectable => true;

        public override void InitView()
        {
            var validator = ServiceFactory.Get<BaseValdetraLicenseValidator>();

            // first verify and populate the validator settings from either START/END date or the in the EXPIRATION tag from *.hex 
            bool bValid = validator.VerifyLicense(LicenseTypes.Trial);
            // Logging runs after VerifyLicense, so it records the properties that verification
            // just filled in.
            validator.LogLicenseProperties();

            // A recorded license type takes priority over the evaluation flags below. A valid
            // Offline license shows TrialActivationView. Any other valid defined type is rewritten
            // to Trial and shows TrialEvaluationView. A failed verification shows
            // TrialActivationView.
            if (validator.QlmLicenseType != LicenseTypes.NotDefined)
            {
                if (bValid)
                {
                    if (validator.QlmLicenseType == LicenseTypes.Offline)
                    {
                        InitView<TrialActivationView>();
                    }
                    else
                    {
                        // The type is assigned before StoreLicenseType so that the store call sees
                        // Trial rather than the earlier type.
                        validator.QlmLicenseType = LicenseTypes.Trial;
                        validator.StoreLicenseType();
                        InitView<TrialEvaluationView>();
                    }
                }
                else
                {
                    InitView<TrialActivationView>();
                }
            }
            // now detect evaluation state
            else if (validator.IsEvaluation)
            {
                // Reached only when no license type is defined; expiry is checked before the
                // evaluation view is chosen.
                if (validator.EvaluationExpired)
                {
                    InitView<TrialExpiredView>();
                }
                else
                {
                    InitView<TrialEvaluationView>();
                }
            }
            else if (validator.NeedsActivation)
            {
                // This branch and the final else both lead to TrialActivationView, so any state
                // that is neither defined nor evaluation ends on the activation view.
                InitView<TrialActivationView>();
            }
            else
            {
                InitView<TrialActivationView>();
            }
        }
    }

    internal class DongleActivationMethod : ActivationMethod
    {
        public override LicenseTypes LicenseType => LicenseTypes.Dongle;
        public override string Name => Resources.UsbKeyName;
        public override string Description => Resources.USBKeyDescription;
        public override string ImageUrl => "/Valdetra.Common;component/Resources/USB.png";

        public override bool IsSelectable => true;

        public override void InitView()
        {
            InitView<DongleActivationView>();
        }
    }

    internal class NetworkActivationMethod : ActivationMethod
    {
        public override LicenseTypes LicenseType => LicenseTypes.Network;
        public override string ImageUrl => "/Valdetra.Common;component/Resources/Network.png";

        public override string Name => Resources.NetworkSiteLicenseName;

        public override string Description => Resources.NetworkSiteLicenseDescription;

        public override bool IsSelectable => true;

        public override void InitView()
        {
            var validator = ServiceFactory.Get<BaseValdetraLicenseValidator>();

            // An existing Offline license takes over the network choice. The expired view needs
            // both IsEvaluation and EvaluationExpired; otherwise the offline evaluation view is
            // shown.
            if (validator.QlmLicenseType == LicenseTypes.Offline)
            {
                if (validator.IsEvaluation && validator.EvaluationExpired)
                {
                    InitView<OfflineExpiredView>();
                }
                else
                {
                    InitView<OfflineEvaluationView>();
                }
            }
            else
            {
                InitView<NetworkActivationView>();
            }
        }
    }

    internal class CloudActivationMethod : ActivationMethod
    {
        public override LicenseTypes LicenseType => LicenseTypes.Cloud;

        public override string Name => Resources.CloudBasedName;

        public override string Description => Resources.CouldBasedDescription;

        public override string ImageUrl => "/Valdetra.Common;component/Resources/Cloud-based.png";

        public override bool IsSelectable => true;

        public override void InitView()
        {
            var validator = ServiceFactory.Get<BaseValdetraLicenseValidator>();

            // first verify and populate the validator settings from either START/END date or the in the EXPIRATION tag from *.hex 
            validator.VerifyLicense(LicenseTypes.Cloud);
            // The result of VerifyLicense is not kept; the branches below read the validator state
            // it leaves behind.
            validator.LogLicenseProperties();

            // New Cloud activation
            if (validator.QlmLicenseType != LicenseTypes.Cloud)
            {
                // Any recorded type other than Cloud, NotDefined included, starts a new cloud
                // activation.
                InitView<CloudActivationView>();
            }
            else
            {
                // The order of these tests matters: a license needing activation gets the
                // activation view even if it is also expired or in evaluation, and expiry wins
                // over evaluation.
                if (validator.NeedsActivation)  // if previous local license has changed time, hide computer details until running activation
                {
                    InitView<CloudActivationView>();
                }
                else if (validator.EvaluationExpired)
                {
                    InitView<CloudExpiredView>();
                }
                else if (validator.IsEvaluation)  // some reason loading ISV Agent no longer loads *.lic files before initializing the license GUI
                {
                    InitView<TrialEvaluationView>();
                }
                else if (validator.IsLicenseValid && !validator.NeedsActivation)
                {
                    InitView<CloudActiveLicenseView>();
                }
                else
                {

                    // License corruption or some other problem - prompt the user to re-activate
                    InitView<CloudActivationView>();
                }
            }
        }
    }
}
