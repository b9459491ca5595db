/*
 * Holds subscription plans, each a Plans enum value with a sorted read-only list of module IDs
 * parsed from XML Plan elements. UpdateSubscriptionPlan changes the given subscription XML in
 * place and returns that same element. When counts are given, it first brings each plan's
 * PatientPanelInstance elements to the requested count and drops instances of plans missing from
 * the request. It then gives every instance that has a Plan attribute that plan's modules and an
 * ActiveTo of timeTo.
 */
using Evvanor.VR.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using static Evvanor.VR.ServerServiceLibrary.Utilities.SubscriptionPlansDatabase;

namespace Evvanor.VR.ServerServiceLibrary.Utilities
{
    public class SubscriptionPlansDatabase
    {

        public class SubscriptionPlan
        {
            public enum Plans
            {
                None = 0,

                VR = 1,

                Mobile = 2,

                PC = 3,
            }

            /// <summary>
            /// The id is cast to int and then to Plans, so an id with no matching enum member still
            /// parses. The name attribute is ignored. Module IDs are sorted ascending, so 9, 3, 6
            /// becomes 3, 6, 9.
            /// </summary>
            public static SubscriptionPlan Parse(XElement xSubscriptionPlan)
            {
                return new SubscriptionPlan()
                {
                    Plan = (Plans)(int)xSubscriptionPlan.Attribute("id"),
                    Modules =
                    xSubscriptionPlan.Elements("Module").Select(xModule => (int)xModule).OrderBy(id => id).ToList().AsReadOnly()
                };
            }

            public Plans Plan { get; private set; }

            public ReadOnlyCollection<int> Modules { get; private set; }


        }

        /// <summary>
        /// Plans keep their XML order.
        /// </summary>
        public static SubscriptionPlansDatabase Parse(XElement xSubscriptionPlans)
        {
            return new SubscriptionPlansDatabase()
            {
                Plans = xSubscriptionPlans.Elements("Plan").Select(xPlan => SubscriptionPlan.Parse(xPlan)).ToList().AsReadOnly()
            };
        }

        public ReadOnlyCollection<SubscriptionPlan> Plans { get; private set; }


        // creates a new sample database 
        public static SubscriptionPlansDatabase SampleDatabase
        {
            get
            {
                // The XML is parsed on every get, so each read returns a new, separate instance.
                return SubscriptionPlansDatabase.Parse(XElement.Parse(@"
                    <xSubscriptionPlans>
                      <Plan id=""1"" name =""Basic"" >
                        <Module>3</Module>
                      </Plan>
                      <Plan id=""2"" name =""Silver"" >
                        <Module>3</Module>
                        <Module>6</Module>
                      </Plan>
                      <Plan id=""3"" name =""Gold"" >
                        <Module>3</Module>
                        <Module>6</Module>
                        <Module>9</Module>
                      </Plan>
                    </xSubscriptionPlans>
                    "));
            }
        }

        public XElement UpdateSubscriptionPlan(XElement xSubscription, DateTime timeTo,  Dictionary<SubscriptionPlan.Plans,int> numberOfPPIsByPlan)
        {
            // Helpers

            void UpdateModules(XElement xPPI)
            {
                // Single throws unless exactly one plan matches the instance's Plan attribute, and
                // the instance needs an existing ModuleIds child to replace. Each module becomes
                // an int element with DistributorId "d" and IsDemo false.
                xPPI.Element("ModuleIds").ReplaceWith(
                                new XElement("ModuleIds",
                                      Plans.Single(
                                            plan => (int)plan.Plan == (int)xPPI.Attribute("Plan")
                                                ).Modules.Select(
                                                    module => new XElement("int", module,
                                                                    new XAttribute("DistributorId", "d"),
                                                                    new XAttribute("IsDemo",false)))));
            }
           
            void AddOrRemoveInstances()
            {
                // Keys are converted to int so they compare with the parsed Plan attribute values.
                var numberOfPPIsByPlanId = numberOfPPIsByPlan.ToDictionary(x => (int)x.Key, x => x.Value);
                // Snapshot taken before any change; instances without a Plan attribute are left
                // out of the whole adjustment.
                var currentPPIsByPlanId = xSubscription.Element("PatientPanelInstances")
                                                        .Elements("PatientPanelInstance")
                                                        .Where(xPPI => xPPI.Attribute("Plan") != null)
                                                        .GroupBy(xPPI => (int)xPPI.Attribute("Plan"))
                                                            .ToDictionary(x=> x.Key, x=> x.ToList());
                void AdjustNumberOfInstances()
                {
                    foreach (var plan in numberOfPPIsByPlanId)
                    {
                        // Requested 3 with 1 existing gives 2 to add; requested 1 with 3 existing
                        // removes the first 2 in document order.
                        var toBeAdded = plan.Value - (currentPPIsByPlanId.ContainsKey(plan.Key)? currentPPIsByPlanId[plan.Key].Count : 0);

                        if (toBeAdded > 0)
                        {
                            for (int i = 0; i < toBeAdded; i++)
                            {
                                xSubscription.Element("PatientPanelInstances").Add(GetNewPPI(plan.Key));
                            }
                        }
                        else if (toBeAdded < 0)
                        {
                            xSubscription.Element("PatientPanelInstances")
                                                        .Elements("PatientPanelInstance")
                                                        .Where(xPPI => (int)xPPI.Attribute("Plan") == plan.Key) 
                                                        .Take(-toBeAdded).ToList().ForEach(xPPI => xPPI.Remove());
                        }
                    }                   
                }
                // Works from the snapshot lists; plans absent from the request were never touched
                // by AdjustNumberOfInstances, so these lists are still accurate.
                void RemovePlansNotRequested()
                {
                    foreach (var plan in currentPPIsByPlanId)
                    {
                        if (numberOfPPIsByPlanId.ContainsKey(plan.Key) == false)
                        {
                            plan.Value.ForEach(xPPI => xPPI.Remove());
                        }
                    }
                }
                AdjustNumberOfInstances();
                RemovePlansNotRequested();
            }

            XElement GetNewPPI(int planId)
            {
                // A new instance has a fresh GUID, empty hardware ID and machine name, and an
                // empty ModuleIds that the module update below fills.
                return new XElement("PatientPanelInstance",
                            new XAttribute("GlobalId", Guid.NewGuid()),
                            new XAttribute("ActiveHardwareId", ""),
                            new XAttribute("MachineName", ""),
                            new XAttribute("Plan", planId),
                            new XElement("ModuleIds")
                        , new XElement("AwaitingPayments")
                       );
            }

            //end of helpers

            if (numberOfPPIsByPlan.Any())
            {
                // An empty dictionary skips adjustment entirely, so existing instances stay as
                // they are rather than all being removed.
                AddOrRemoveInstances();
            }
            // Runs on every call, so modules and ActiveTo are refreshed even when no counts were
            // given.
            foreach (var xPPI in xSubscription.Element("PatientPanelInstances")
                                                        .Elements("PatientPanelInstance")
                                                        .Where(xPPI => xPPI.Attribute("Plan") != null))
            {
                UpdateModules(xPPI);
                xPPI.SetAttributeValue("ActiveTo", timeTo);
            }

            return xSubscription;
        }
    }
}
