/*
 * Builds a subscription from an XML string by turning every PatientPanelInstance element, found at
 * any depth, into an instance. Whether a plan exists, when it ends and whether it has expired are
 * all worked out from the first instance that reports a plan.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.Server
{
    public class Subscription
    {
        #region Fields

        private ObservableCollection<PatientPanelInstance> _patientPanelInstances;

        #endregion
       
        #region Constructors

        public Subscription()
        {
        }

        public Subscription(string _xSubscription)
        {
            // XElement.Parse throws on malformed XML, so a bad string fails the constructor.
            XElement xSubscription = XElement.Parse(_xSubscription);

            PatientPanelInstances = new ObservableCollection<PatientPanelInstance>(xSubscription.Descendants("PatientPanelInstance")
                .Select(xPPI => new PatientPanelInstance(xPPI)));

        }

        #endregion

        #region Properties

        public ObservableCollection<PatientPanelInstance> PatientPanelInstances
        {
            get
            {
                // Created on first read, so a null assigned through the setter is replaced by an
                // empty collection the next time the property is read.
                if (_patientPanelInstances == null)
                {
                    _patientPanelInstances = new ObservableCollection<PatientPanelInstance>();
                }
                return _patientPanelInstances;
            }
            set
            {
                _patientPanelInstances = value;
            }
        }

        public bool HasSubscriptionPlan
        {
            get
            {
                return PatientPanelInstances.Any(ppi => ppi.HasSubscriptionPlan);
            }
        }

        public DateTime? SubscriptionPlanActiveTo
        {
            get
            {
                // Takes only the first instance that has a plan, so the end dates of any later
                // plans are ignored.
                return PatientPanelInstances.FirstOrDefault(ppi => ppi.HasSubscriptionPlan)?.ActiveTo;
            }
        }

        public bool HasSubscriptionPlanExpired
        {
            get
            {
                if (HasSubscriptionPlan)
                {
                    // Compares against today's UTC date. With ActiveTo equal to yesterday the plan
                    // counts as expired, while ActiveTo equal to today does not. A null ActiveTo
                    // makes the lifted comparison false, so the plan is not reported as expired.
                    return SubscriptionPlanActiveTo < DateTime.UtcNow.Date;
                }
                return false;
            }
        }
        #endregion
    }
}
