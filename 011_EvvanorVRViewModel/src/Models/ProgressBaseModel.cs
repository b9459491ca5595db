/*
 * Turns paired left- and right-leg load samples into time series of body-dynamics values, and
 * slices any series by phase time ranges. Samples come parsed from XML resource elements, as two
 * caller lists, or one at a time through AddDataPoint, and each sum of the two legs goes through
 * addDataPoint. addDataPoint derives force from the load above body weight, acceleration as force
 * over weight, velocity and center-of-mass height by step integration, and power as velocity times
 * force. The integration state lives in the "last"/"current" fields, so samples must be fed in
 * time order and each instance follows one recording. GetMarkers groups XML marker ticks into
 * per-phase start/end ranges, which the GetPhaseData overloads use to filter a chosen series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// Each result depends on every earlier sample, because velocity, height, the force dead band,
    /// the correction velocity and the landing flag all carry over between addDataPoint calls;
    /// nothing resets them, so replaying data needs a new instance.
    /// </summary>
    public class MultitestReportParts
    {
        /// <summary>
        /// Right leg data
        /// </summary>
        private List<WebServicesClient.Server.DataPointEx> _rightLegData;
        /// <summary>
        /// Left leg data
        /// </summary>
        private List<WebServicesClient.Server.DataPointEx> _leftLegData;
        /// <summary>
        /// Patient weight
        /// </summary>
        private double _patientWeight;
        /// <summary>
        /// Gravity
        /// </summary>
        private const double g = 9.81;
        /// <summary>
        /// Force in newtons divided by 100
        /// </summary>
        private List<WebServicesClient.Server.DataPointEx> _forceInNewtonsDividedBy100;
        /// <summary>
        /// Center of mass as height in centimeters
        /// </summary>
        private List<WebServicesClient.Server.DataPointEx> _centerOfMassAsHeightInCentimeters;
        /// <summary>
        /// Velocity in meters per second
        /// </summary>
        private List<WebServicesClient.Server.DataPointEx> _velocityInMetersPerSecond;
        /// <summary>
        /// Acceleration in meters per second squared
        /// </summary>
        private List<WebServicesClient.Server.DataPointEx> _accelerationInMetersPerSecondsSquared;
        /// <summary>
        /// Power in watts divided by 100
        /// </summary>
        private List<WebServicesClient.Server.DataPointEx> _powerInWattsDividedBy100;
        /// <summary>
        /// Last force value
        /// </summary>
        private double _lastForceValue;
        /// <summary>
        /// Current force value
        /// </summary>
        private double _currentForceValue;
        /// <summary>
        /// Last acceleration value
        /// </summary>
        private double _lastAccelerationValue;
        /// <summary>
        /// Current acceleration value
        /// </summary>
        private double _currentAccelerationValue;
        /// <summary>
        /// Last velocity value
        /// </summary>
        private double _lastVelocityValue;
        /// <summary>
        /// Current velocity value
        /// </summary>
        private double _currentVelocityValue;
        /// <summary>
        /// Velocity correction value
        /// </summary>
        private double _vCorrectionValue;
        /// <summary>
        /// Current power value
        /// </summary>
        private double _currentPowerValue;
        /// <summary>
        /// Last length value
        /// </summary>
        private double _lastLengthValue;
        /// <summary>
        /// Center of mass current value
        /// </summary>
        private double _currentCenterOfMassValue;
        /// <summary>
        /// Last time value
        /// </summary>
        private long _lastTimeValue;
        /// <summary>
        /// Current delta time 
        /// </summary>
        private double _currentDeltaTime;
        /// <summary>
        /// Check for landing
        /// </summary>
        private bool _checkForLanding;

        /// <summary>
        /// Left leg
        /// </summary>
        public List<WebServicesClient.Server.DataPointEx> LeftLeg => _leftLegData;
        /// <summary>
        /// Right leg
        /// </summary>
        public List<WebServicesClient.Server.DataPointEx> RightLeg => _rightLegData;
        /// <summary>
        /// Force in newtons divided by 100
        /// </summary>
        public List<WebServicesClient.Server.DataPointEx> Force => _forceInNewtonsDividedBy100;
        /// <summary>
        /// Center of mass as height in centimeters
        /// </summary>
        public List<WebServicesClient.Server.DataPointEx> CenterOfMass => _centerOfMassAsHeightInCentimeters;
        /// <summary>
        /// Velocity in meters per second
        /// </summary>
        public List<WebServicesClient.Server.DataPointEx> Velocity => _velocityInMetersPerSecond;
        /// <summary>
        /// Acceleration in meters per second squared
        /// </summary>
        public List<WebServicesClient.Server.DataPointEx> Acceleration => _accelerationInMetersPerSecondsSquared;
        /// <summary>
        /// Power in watts divided by 100
        /// </summary>
        public List<WebServicesClient.Server.DataPointEx> Power => _powerInWattsDividedBy100;
        /// <summary>
        /// Patient weight
        /// </summary>
        public double PatientWeight => _patientWeight;
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="resources"><see cref="List{XElement}"/> resources</param>
        /// <param name="patientWeight"><see cref="double"/> patient weight</param>
        public MultitestReportParts(List<XElement> resources, double patientWeight) : this()
        {
            // The chained parameterless constructor has already allocated the empty lists that
            // fillResources appends to.
            fillResources(resources);
            // Weight is set after parsing but before calculateValues, which divides by it in
            // evaluateAcceleration; a weight of zero gives infinite or NaN acceleration rather
            // than an exception.
            _patientWeight = patientWeight;
            calculateValues();
        }
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="rightLegData"><see cref="List{DataPoint}"/> right leg data</param>
        /// <param name="leftLegData"><see cref="List{DataPoint}"/> left leg data</param>
        /// <param name="patientWeight"><see cref="double"/> patient weight</param>
        public MultitestReportParts(List<WebServicesClient.Server.DataPointEx> rightLegData, 
                                    List<WebServicesClient.Server.DataPointEx> leftLegData, double patientWeight)
        {
            // The caller's lists are kept by reference, so later AddDataPoint calls append to
            // them, and outside changes to them show through LeftLeg and RightLeg.
            _rightLegData = rightLegData;
            _leftLegData = leftLegData;
            _patientWeight = patientWeight;
            _forceInNewtonsDividedBy100 = new List<WebServicesClient.Server.DataPointEx>();
            _centerOfMassAsHeightInCentimeters = new List<WebServicesClient.Server.DataPointEx>();
            _velocityInMetersPerSecond = new List<WebServicesClient.Server.DataPointEx>();
            _accelerationInMetersPerSecondsSquared = new List<WebServicesClient.Server.DataPointEx>();
            _powerInWattsDividedBy100 = new List<WebServicesClient.Server.DataPointEx>();
            // Fills the derived series at once; if the two legs differ in count, those series stay
            // empty (see calculateValues).
            calculateValues();
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public MultitestReportParts()
        {
            // Starts with empty series and the integration fields at their defaults; samples then
            // arrive through AddDataPoint.
            _rightLegData = new List<WebServicesClient.Server.DataPointEx>();
            _leftLegData = new List<WebServicesClient.Server.DataPointEx>();
            _forceInNewtonsDividedBy100 = new List<WebServicesClient.Server.DataPointEx>();
            _centerOfMassAsHeightInCentimeters = new List<WebServicesClient.Server.DataPointEx>();
            _velocityInMetersPerSecond = new List<WebServicesClient.Server.DataPointEx>();
            _accelerationInMetersPerSecondsSquared = new List<WebServicesClient.Server.DataPointEx>();
            _powerInWattsDividedBy100 = new List<WebServicesClient.Server.DataPointEx>();
        }

        /// <summary>
        /// Add data point to data forms
        /// </summary>
        /// <param name="time"><see cref="DateTime"/></param>
        /// <param name="rightLegValue"><see cref="double"/></param>
        /// <param name="leftLegValue"><see cref="double"/></param>
        public void AddDataPoint(DateTime time, double rightLegValue, double leftLegValue)
        {
            // Leg values are stored raw; only their sum feeds the derived series, which gain one
            // point each per call.
            _rightLegData.Add(new WebServicesClient.Server.DataPointEx(time, rightLegValue,null,null,0,0));
            _leftLegData.Add(new WebServicesClient.Server.DataPointEx(time, leftLegValue,null,null,0,0));
            var totalWeight = rightLegValue + leftLegValue;
            // The time step is measured from _lastTimeValue; on an instance built empty, that
            // field holds its default of zero ticks until the first addDataPoint call sets it.
            addDataPoint(time, totalWeight);
        }

        /// <summary>
        /// Get phase data for selected data type
        /// </summary>
        /// <param name="Type"><see cref="GammaPartType"/> data type</param>
        /// <param name="PhaseMarkers"><see cref="Dictionary{T1, T2}"/> phase markers</param>
        /// <returns><see cref="List{T1}"/></returns>
        public List<WebServicesClient.Server.DataPointEx> GetPhaseData(GammaPartType Type, Dictionary<long, long> PhaseMarkers)
        {
            // Any type not handled by the switch leaves this empty list as the source, so the
            // result is empty.
            List<WebServicesClient.Server.DataPointEx> source = new List<WebServicesClient.Server.DataPointEx>();
            List<WebServicesClient.Server.DataPointEx> returnedData = new List<WebServicesClient.Server.DataPointEx>();
            switch (Type)
            {
                case GammaPartType.RightLegLoad:
                    source = _rightLegData;
                    break;

                case GammaPartType.LeftLegLoad:
                    source = _leftLegData;
                    break;

                case GammaPartType.Force:
                    source = _forceInNewtonsDividedBy100;
                    break;

                case GammaPartType.CenterOfMass:
                    source = _centerOfMassAsHeightInCentimeters;
                    break;

                case GammaPartType.Velocity:
                    source = _velocityInMetersPerSecond;
                    break;

                case GammaPartType.Acceleration:
                    source = _accelerationInMetersPerSecondsSquared;
                    break;

                case GammaPartType.Power:
                    source = _powerInWattsDividedBy100;
                    break;
            }

            // Each entry is an inclusive tick range, with the start as key and the end as value.
            // Ranges are searched independently in dictionary enumeration order, so overlapping
            // ranges add the same points more than once, and the result is flat rather than
            // grouped by range.
            foreach (var marker in PhaseMarkers)
            {
                var values = source.Where(value =>
                    value.X.Ticks >= marker.Key && value.X.Ticks <= marker.Value);

                returnedData.AddRange(values);
            }

            return returnedData;
        }
        /// <summary>
        /// Get phase data for selected data type
        /// </summary>
        /// <param name="Type"><see cref="GammaPartType"/> data type</param>
        /// <param name="xMarkers"><see cref="XElement"/> markers</param>
        /// <param name="phasesCount"><see cref="int"/>phases count</param>
        /// <param name="phaseNumber"><see cref="int"/>phase number</param>
        /// <returns><see cref="List{T1}"/></returns>
        public List<List<WebServicesClient.Server.DataPointEx>> GetPhaseData(GammaPartType Type, XElement xMarkers, 
                                                                int phasesCount, int phaseNumber)
        {
            // The groups are rebuilt from the XML on every call.
            var mGroup = GetMarkers(xMarkers, phasesCount);
            List<WebServicesClient.Server.DataPointEx> source = new List<WebServicesClient.Server.DataPointEx>();
            List<List<WebServicesClient.Server.DataPointEx>> returnedData = new List<List<WebServicesClient.Server.DataPointEx>>();
            switch (Type)
            {
                case GammaPartType.RightLegLoad:
                    source = _rightLegData;
                    break;

                case GammaPartType.LeftLegLoad:
                    source = _leftLegData;
                    break;

                case GammaPartType.Force:
                    source = _forceInNewtonsDividedBy100;
                    break;

                case GammaPartType.CenterOfMass:
                    source = _centerOfMassAsHeightInCentimeters;
                    break;

                case GammaPartType.Velocity:
                    source = _velocityInMetersPerSecond;
                    break;

                case GammaPartType.Acceleration:
                    source = _accelerationInMetersPerSecondsSquared;
                    break;

                case GammaPartType.Power:
                    source = _powerInWattsDividedBy100;
                    break;
            }

            // GetMarkers fills groups from index 0 upward, so the non-null groups form a prefix,
            // and this check ensures mGroup[phaseNumber] exists and is non-null. E.g. three marker
            // ticks with phasesCount 2 give two groups, so phaseNumber 2 returns an empty list. A
            // negative phaseNumber passes the check and then fails on indexing.
            if (phaseNumber + 1 > mGroup.Where(x => x != null).Count())
            {
                return returnedData;
            }
         
            // Unlike the dictionary overload, each range of the phase yields its own inner list,
            // one per repetition of that phase, in the order GetMarkers added them.
            foreach (var marker in mGroup[phaseNumber])
            {
                returnedData.Add(source.Where(value =>
                    value.X.Ticks >= marker.Key && value.X.Ticks <= marker.Value).ToList());
            }

            return returnedData;
        }
        /// <summary>
        /// Calculate data forms
        /// </summary>
        private void calculateValues()
        {
            // Seeding the last time with the first sample's ticks makes the first step zero
            // seconds, so the first point adds no velocity or height. An empty right leg keeps the
            // previous value.
            _lastTimeValue = _rightLegData.Count > 0 ? _rightLegData[0].X.Ticks : _lastTimeValue;

            // Samples are paired by index, so unequal counts would misalign them; in that case no
            // derived values are produced at all.
            if (_rightLegData.Count != _leftLegData.Count)
            {
                return;
            }

            for (int i = 0; i < _rightLegData.Count; i++)
            {
                var totalWeight = _rightLegData[i].Y + _leftLegData[i].Y;
                // The right-leg timestamp stands for both legs; left-leg times are not compared.
                var timeElapsed = _rightLegData[i].X;

                addDataPoint(timeElapsed, totalWeight);
            }
        }
        /// <summary>
        /// Get markers as dictionary
        /// </summary>
        /// <param name="xMarkers"><see cref="XElement"/> vr report markers</param>
        /// <param name="phasesCount"><see cref="int"/>phases count</param>
        /// <returns><see cref="Dictionary{T1, T2}"/></returns>
        public Dictionary<long,long>[] GetMarkers(XElement xMarkers, int phasesCount)
        {
            // Each child element must carry a "t" attribute holding a tick count; a missing one
            // throws NullReferenceException, and a non-numeric one throws FormatException.
            var devicePhasesMarkers = new List<long>();
            foreach (var eMarker in xMarkers.Elements())
            {
                devicePhasesMarkers.Add(Convert.ToInt64(eMarker.Attribute("t").Value));
            }

            // Entry k holds the ranges of phase k; any entry that never receives a range stays
            // null.
            var dict = new Dictionary<long, long>[phasesCount];
            var k = 0;

            // Consecutive ticks form ranges assigned to the phases in turn, and after the last
            // phase the extra i++ skips the range between repetitions. With phasesCount 2 and
            // ticks t0..t5, phase 0 gets t0-t1 and t3-t4, phase 1 gets t1-t2 and t4-t5, and t2-t3
            // is dropped. Fewer than two ticks leave all entries null, and a phasesCount of 0
            // fails on the first index.
            for (int i = 0; i < devicePhasesMarkers.Count - 1; i++)
            {
                if (dict[k] == null)
                {
                    dict[k] = new Dictionary<long, long>();
                }

                // Dictionary.Add throws ArgumentException if the same start tick reaches one phase
                // twice.
                dict[k].Add(devicePhasesMarkers[i], devicePhasesMarkers[i + 1]);
                k++;
                if (k >= phasesCount)
                {
                    k = 0;
                    i++;
                }
            }
            return dict;
        }
        /// <summary>
        /// Add data point to reports data
        /// </summary>
        /// <param name="time"><see cref="DateTime"/></param>
        /// <param name="totalWeight"><see cref="double"/></param>
        private void addDataPoint(DateTime time, double totalWeight)
        {
            // Seconds elapsed since the previous point; every integration below uses this step,
            // and a timestamp earlier than the previous one makes it negative.
            _currentDeltaTime = (time - new DateTime(_lastTimeValue)).TotalSeconds;

            // The order follows the dependencies: acceleration needs this force, velocity needs
            // the acceleration, height needs the velocity and may zero it, and power reads the
            // velocity after that.
            evaluateForce(totalWeight);
            evaluateAcceleration();
            evaluateVelocity();
            evaluateCenterOfMass();
            evaluatePower();

            // Force and power are stored divided by 100 and height multiplied by 100, while
            // acceleration and velocity keep their units.
            _forceInNewtonsDividedBy100.Add(new WebServicesClient.Server.DataPointEx(time, _currentForceValue / 100,null,null,0,0));
            _accelerationInMetersPerSecondsSquared.Add(new WebServicesClient.Server.DataPointEx(time, _currentAccelerationValue, null, null, 0, 0));
            _velocityInMetersPerSecond.Add(new WebServicesClient.Server.DataPointEx(time, _currentVelocityValue, null, null, 0, 0));
            _powerInWattsDividedBy100.Add(new WebServicesClient.Server.DataPointEx(time, _currentPowerValue / 100, null, null, 0, 0));
            _centerOfMassAsHeightInCentimeters.Add(new WebServicesClient.Server.DataPointEx(time, _currentCenterOfMassValue * 100, null, null, 0, 0));

            // Must come last, so that the next call measures its step from this point.
            _lastTimeValue = time.Ticks;
        }
        /// <summary>
        /// Evaluate force
        /// </summary>
        /// <param name="totalWeight"><see cref="double"/>total weight value</param>
        private void evaluateForce(double totalWeight)
        {
            // Load above body weight times g; with loads in kilograms, as g = 9.81 implies, this
            // is net force in newtons. E.g. weight 70 and a total of 80 give (80 - 70) * 9.81 =
            // 98.1.
            _currentForceValue = ((totalWeight) - _patientWeight) * g;

            // Dead band: a value within ±10 is zeroed only if the previous stored value was too,
            // so the first small value after a large one is kept. With weight 70, a total of 70.5
            // gives 4.905, which becomes 0 after a quiet sample.
            if (Math.Abs(_currentForceValue) <= 10 && Math.Abs(_lastForceValue) <= 10)
            {
                _currentForceValue = 0;
            }

            // Stores the value after the dead band, so the next test compares against what was
            // output.
            _lastForceValue = _currentForceValue;
        }
        /// <summary>
        /// Evaluate acceleration
        /// </summary>
        private void evaluateAcceleration()
        {
            // Net force over body mass; a zero total load gives force -weight * g and so an
            // acceleration at or near -g.
            _currentAccelerationValue = _currentForceValue / _patientWeight;
            // Because the last value is overwritten here, the landing tests in
            // evaluateCenterOfMass see _lastAccelerationValue equal to the current acceleration
            // until that method assigns it again.
            _lastAccelerationValue = _currentAccelerationValue;
        }
        /// <summary>
        /// Evaluate velocity
        /// </summary>
        private void evaluateVelocity()
        {
            // Euler step: the previous velocity plus acceleration times the step. For 70 kg, 98.1
            // N gives 1.4014 m/s², which adds about 0.014 m/s over 0.01 s.
            _currentVelocityValue = _lastVelocityValue + _currentAccelerationValue * _currentDeltaTime;

            if (_currentVelocityValue > 0 &&
                _currentAccelerationValue == 0 &&
                _lastVelocityValue == 0)
            {
                _lastVelocityValue -= g * _currentDeltaTime;
                _currentVelocityValue = 0;
                return;
            }

            if (_currentVelocityValue < 0 &&
                _currentAccelerationValue == 0 &&
                _lastVelocityValue == 0)
            {
                _lastVelocityValue += g * _currentDeltaTime;
                _currentVelocityValue = 0;
                return;
            }
            // Carries the velocity into the next step; evaluateCenterOfMass may still zero it
            // afterward when the speed exceeds 5.
            _lastVelocityValue = _currentVelocityValue;
        }
        /// <summary>
        /// Evaluate power
        /// </summary>
        private void evaluatePower()
        {
            // Uses the force after its dead band and the velocity after any clamp in
            // evaluateCenterOfMass.
            _currentPowerValue = _currentVelocityValue * _currentForceValue;
        }
        /// <summary>
        /// Evaluate center of mass
        /// </summary>
        private void evaluateCenterOfMass()
        {
            // The height integrates from the previous height using this step's velocity and
            // acceleration.
            _currentCenterOfMassValue = _lastLengthValue +
                                        _currentVelocityValue * _currentDeltaTime -
                                        _currentAccelerationValue * _currentDeltaTime * _currentDeltaTime / 2;

            // At rest with no net force, a height slightly below zero (above -0.4) is pulled up by
            // a growing correction velocity, and a positive height is pulled down. The correction
            // persists across calls and is cleared only when the height snaps to zero.
            if (_currentVelocityValue == 0 &&
                _currentAccelerationValue == 0 &&
                _currentCenterOfMassValue < 0 &&
                _currentCenterOfMassValue > -0.4)
            {
                // The correction grows by g per second, so the pull speeds up like a free fall
                // toward zero.
                _vCorrectionValue += g * _currentDeltaTime;
                _currentCenterOfMassValue += _vCorrectionValue * _currentDeltaTime + g * _currentDeltaTime * _currentDeltaTime / 2;

                // Within 0.05 of zero the height snaps to zero and the correction starts over.
                if (Math.Abs(_currentCenterOfMassValue) < 0.05)
                {
                    _currentCenterOfMassValue = 0;
                    _vCorrectionValue = 0;
                }
            }
            else if (_currentVelocityValue == 0 &&
                     _currentAccelerationValue == 0 &&
                     _currentCenterOfMassValue > 0)
            {
                // E.g. with a step of 0.01 s, height 0.1 and correction 0, the correction becomes
                // 0.0981, and the height drops by 0.0981 * 0.01 + 9.81 * 0.0001 / 2 ≈ 0.00147, to
                // about 0.0985.
                _vCorrectionValue += g * _currentDeltaTime;
                _currentCenterOfMassValue -= _vCorrectionValue * _currentDeltaTime + g * _currentDeltaTime * _currentDeltaTime / 2;

                if (Math.Abs(_currentCenterOfMassValue) < 0.05)
                {
                    _currentCenterOfMassValue = 0;
                    _vCorrectionValue = 0;
                }
            }
            // Heights beyond ±2 and speeds beyond 5 reset both the current and the carried value
            // to zero.
            if (Math.Abs(_currentCenterOfMassValue) > 2)
            {
                _currentCenterOfMassValue = _lastLengthValue = 0;
            }
            if (Math.Abs(_currentVelocityValue) > 5)
            {
                _lastVelocityValue = _currentVelocityValue = 0;
            }

            // The height carried into the next step, before the flight and landing adjustments
            // below.
            _lastLengthValue = _currentCenterOfMassValue;

            // Since _lastAccelerationValue already equals the current one, this flags a descent in
            // flight: acceleration exactly -g and a falling velocity.
            if (_lastAccelerationValue == -g &&
                _currentVelocityValue < 0 &&
                _currentAccelerationValue == _lastAccelerationValue)
            {
                _checkForLanding = true;
            }

            // Once flagged, the first sample with acceleration of zero or more, meaning a load
            // back at or above body weight, resets the height to zero and clears the flag.
            if (_checkForLanding && _lastAccelerationValue >= 0)
            {
                _currentCenterOfMassValue = _lastLengthValue = 0;
                _checkForLanding = false;
            }

            // Keeps the last acceleration equal to the current one after this sample's tests.
            _lastAccelerationValue = _currentAccelerationValue;

            // In flight below zero, the next step integrates from zero, while this sample keeps
            // its negative height.
            if (_currentAccelerationValue == -g && _currentCenterOfMassValue < 0)
            {
                _lastLengthValue = 0;
            }
        }
        /// <summary>
        /// Fill resource members
        /// </summary>
        /// <param name="resources"><see cref="List{XElement}"/></param>
        private void fillResources(List<XElement> resources)
        {
            // Each resource needs a "Type" attribute; a missing one throws NullReferenceException.
            foreach (var resource in resources)
            {
                var type = resource.Attribute("Type").Value;

                foreach (var dataPoint in resource.Elements())
                {
                    // "t" is a tick count, and "v" is parsed with the invariant culture, so a
                    // decimal point is expected whatever the system locale.
                    var timeElapsed = new DateTime(Convert.ToInt64(dataPoint.Attribute("t").Value));
                    var elementValue = Convert.ToDouble(dataPoint.Attribute("v").Value, System.Globalization.CultureInfo.InvariantCulture);
                    // The type is compared with the integer string of LeftLegLoad; every other
                    // type value goes to the right leg.
                    if (type == ((int)GammaPartType.LeftLegLoad).ToString())
                    {
                        _leftLegData.Add(new WebServicesClient.Server.DataPointEx(timeElapsed, elementValue, null, null, 0, 0));
                    }
                    else
                    {
                        // Points are appended in XML order, and calculateValues later pairs them
                        // by index with the left leg.
                        _rightLegData.Add(new WebServicesClient.Server.DataPointEx(timeElapsed, elementValue, null, null, 0, 0));
                    }
                }
            }
        }
    }
}
