/*
 * Maps a statistic, given as a category plus an integer type id, to what the statistic views need:
 * a logo path, a display unit, a localized name and description, a formatted value string, the
 * rule that reduces a list of scores to one representative value, a grouping id for shared charts,
 * and several yes/no traits. All members are static and keep no state; most cast the raw type id
 * to the enum that belongs to the category and switch on it. Values are formatted along
 * ConvertAndFormatStatisticValueWithUnit, then FormatStatisticValueWithUnit, then
 * FormatStatisticValue, with FormatBalanceValue handling the Balance category. The descriptive
 * members read XML databases through PathProvider and SystemHelpers, and the current language
 * through the IDialogService that InstanceFactory returns.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// The same integer type id means different things in different categories, because each branch
    /// casts it to that category's own enum (RangeOfMotionTypes, SupportiveOnlyTypes,
    /// GoNoGoTestTypes and so on). Callers must always pass the pair together. Several lookups
    /// throw ArgumentException for pairs they do not list, so adding a new category or type usually
    /// means extending more than one switch here.
    /// </summary>
    public static class StatisticHelpers
    {
        /// <summary>
        /// Fixed grouping id returned by GetGroupingId, unlike the computed ids, which are category
        /// value plus type value. It is shared across categories, so GoNoGo reaction times and the
        /// four Supportive slope-duration signals land in one group.
        /// </summary>
        private const int MillisecondsGroupingId = 10009;
        /// <summary>
        /// Second fixed grouping id shared across categories. GetGroupingId returns it for the
        /// GoNoGo trial and repetition counts and for the FukudaStepping angle, so these end up
        /// grouped together.
        /// </summary>
        private const int SharedLineViewGroupingId = 10012;

        /// <summary>
        /// Overload for callers that hold the category as a raw int. The cast is not range-checked,
        /// so an int with no matching enum member falls to the default branch of the enum overload
        /// and throws.
        /// </summary>
        public static string GetRelativeLogoPath(int categoryId, int statisticTypeId)
        {
            return GetRelativeLogoPath((StatisticCategories)categoryId, statisticTypeId);
        }

        /// <summary>
        /// Builds the path of the icon shown for a statistic. Categories with their own folder
        /// combine PatientPanelResourcesPath with a relative folder and "&lt;typeId&gt;.png".
        /// Others ask PathProvider for a therapeutic-task or control-mode logo, or take the empty
        /// image directly. Any category not listed throws.
        /// </summary>
        public static string GetRelativeLogoPath(StatisticCategories categoryId, int statisticTypeId)
        {
            string logoPath = "";
            switch (categoryId)
            {
                case StatisticCategories.StrengthTests:
                case StatisticCategories.Strength:
                case StatisticCategories.Flexibility:
                case StatisticCategories.RangeOfMotion:
                case StatisticCategories.Gait:
                case StatisticCategories.FitnessTest:
                    // For these six categories the type id is passed to PathProvider as a
                    // therapeutic task id, so the logo is that task's logo.
                    logoPath = PathProvider.GetTherapeuticTaskLogoPath(statisticTypeId);
                    break;

                case StatisticCategories.Coordination:
                    // Example: type id 12 gives PatientPanelResourcesPath combined with
                    // Img\Others\MovementIcons\12.png. The relative part uses backslash separators
                    // as written, and the file is not checked here; the existence check after the
                    // switch handles a missing file.
                    logoPath = Path.Combine(PathProvider.PatientPanelResourcesPath, @"Img\Others\MovementIcons\" + statisticTypeId + ".png");
                    break;

                case StatisticCategories.MaximumAngle:
                    RangeOfMotionTypes rom = (RangeOfMotionTypes)statisticTypeId;
                    // These two range-of-motion types have no angle icon and always get the empty
                    // image. Every other MaximumAngle type looks for a colored icon named after
                    // its type id.
                    if (rom == RangeOfMotionTypes.MaxShoulderFlexionHoldingDistanceSingle || rom == RangeOfMotionTypes.MaxShoulderInward)
                    {
                        logoPath = PathProvider.GetEmptyImgPath();
                    }
                    else
                    {
                        logoPath = Path.Combine(PathProvider.PatientPanelResourcesPath, @"Img\Others\MaxAngleColorIcons\" + statisticTypeId + ".png");
                    }
                    break;

                case StatisticCategories.MaximumMuscleActivity:
                case StatisticCategories.MovingThrough:
                case StatisticCategories.MovingSpeed:
                    // These categories use the control-mode logo for the type id, requested with
                    // the Both variant.
                    logoPath = PathProvider.GetControlModeLogoPath(statisticTypeId, Variants.Both);
                    break;

                case StatisticCategories.StrengthAssessments:
                    logoPath = Path.Combine(PathProvider.PatientPanelResourcesPath, @"Img\Others\StrengthIcons\" + statisticTypeId + ".png");
                    break;

                case StatisticCategories.CogniStrength:
                    logoPath = Path.Combine(PathProvider.PatientPanelResourcesPath, @"Img\Others\XCogniStrengthTestIcons\" + statisticTypeId + ".png");
                    break;

                case StatisticCategories.StabilityTest:
                    logoPath = Path.Combine(PathProvider.PatientPanelResourcesPath, @"Img\Others\StabilityTestElements\" + statisticTypeId + ".png");
                    break;

                case StatisticCategories.Balance:
                    logoPath = Path.Combine(PathProvider.PatientPanelResourcesPath, @"Img\Others\MovementPartsIcons\" + statisticTypeId + ".png");
                    break;

                case StatisticCategories.Pillar:
                case StatisticCategories.MuscleStrengthAssessment:
                case StatisticCategories.Supportive:
                case StatisticCategories.Balancing:
                case StatisticCategories.RombergBalance:
                case StatisticCategories.UnterbergerStepping:
                case StatisticCategories.StepsTest:
                case StatisticCategories.GoNoGo:
                case StatisticCategories.FukudaStepping:
                case StatisticCategories.Timer:
                case StatisticCategories.PronunciationAssessment:
                case StatisticCategories.InnerStrength:
                    // Categories that show no logo at all. They return the empty image, which
                    // HasLogo reports as no logo.
                    logoPath = PathProvider.GetEmptyImgPath();
                    break;
                default:
                    // An unlisted category throws a plain Exception rather than returning a
                    // fallback, so every new StatisticCategories member that reaches a logo view
                    // needs a case here.
                    throw new Exception("specified type of therapeutic task category is not supported yet");
            }

            // A missing file is replaced by the empty image, but only while a resources root is
            // configured. If PatientPanelResourcesPath is null or empty, the computed path is
            // returned unchecked, so the caller may get a path that does not exist.
            if (!String.IsNullOrEmpty(PathProvider.PatientPanelResourcesPath) && !File.Exists(logoPath))
            {
                logoPath = PathProvider.GetEmptyImgPath();
            }

            return logoPath;
        }

        /// <summary>
        /// Entry point for showing a stored value in the user's unit system. A null unit returns
        /// the raw number as text without conversion. NaN becomes "-" and infinities are printed as
        /// they are. Only finite values go through StaticHelpers.ConvertValue and ConvertUnit for
        /// the given UnitSystems, and then through FormatStatisticValueWithUnit.
        /// </summary>
        public static string ConvertAndFormatStatisticValueWithUnit(double value, string metricalUnit, StatisticCategories parentType, int statisticTypeId, UnitSystems unitSystem)
        {
            if (metricalUnit == null)
            {
                return value.ToString();
            }
            // NaN is the "no value" marker that GetRepresentativeValue returns for empty score
            // lists and for the None method. Here it is shown as a dash instead of being
            // converted.
            if (double.IsNaN(value))
            {
                return "-";
            }
            else if (double.IsInfinity(value))
            {
                return value.ToString();
            }

            // Value and unit are converted from the same metric unit string, so the number and its
            // label stay in step. Converting only one of them would print, for example, an
            // imperial number next to a metric label.
            double convertedValue = StaticHelpers.ConvertValue(value, metricalUnit, unitSystem);
            string convertedUnit = StaticHelpers.ConvertUnit(metricalUnit, unitSystem);

            return FormatStatisticValueWithUnit(convertedValue, convertedUnit, parentType, statisticTypeId);
        }

        /// <summary>
        /// Appends the unit to the formatted number, with the separator that
        /// StaticHelpers.GetSpaceForUnit chooses for that unit. No unit conversion happens here;
        /// the value must already be in the given unit.
        /// </summary>
        public static string FormatStatisticValueWithUnit(double value, string unit, StatisticCategories parentType, int statisticTypeId)
        {
            string formattedValue = FormatStatisticValue(value, unit, parentType, statisticTypeId);
            // With a null unit, FormatStatisticValue returns the plain number and String.Format
            // writes the null argument as empty text, so only the number and the separator remain.
            return String.Format("{0}{1}{2}", formattedValue, StaticHelpers.GetSpaceForUnit(unit), unit);
        }

        /// <summary>
        /// Formats the number alone. It repeats the null, NaN and infinity guards so that it is
        /// safe to call directly, not only through ConvertAndFormatStatisticValueWithUnit. Balance
        /// values get the arrow notation of FormatBalanceValue; all other categories use the
        /// generic StaticHelpers.FormatValue.
        /// </summary>
        public static string FormatStatisticValue(double value, string unit, StatisticCategories parentType, int statisticTypeId)
        {
            if (unit == null)
            {
                return value.ToString();
            }
            if (double.IsNaN(value))
            {
                return "-";
            }
            else if (double.IsInfinity(value))
            {
                return value.ToString();
            }

            // Balance is the only category with its own number format. Its unit still comes from
            // the caller and is appended afterwards by FormatStatisticValueWithUnit.
            if (parentType == StatisticCategories.Balance)
            {
                return StatisticHelpers.FormatBalanceValue(value, statisticTypeId);
            }

            return StaticHelpers.FormatValue(value, null);
        }

        /// <summary>
        /// Turns one balance value into a two-sided reading. For Balance, Fluency and the default
        /// types the value is treated as one share of 100 and shown next to its complement.
        /// CenterOfMass is a signed offset and is shown with a direction arrow instead.
        /// </summary>
        public static string FormatBalanceValue(double value, int statisticTypeId)
        {
            switch ((BalanceTypes)statisticTypeId)
            {
                case BalanceTypes.Balance:
                case BalanceTypes.Fluency:
                    {
                        // Example: value 30 gives "↓ 30 ↑ 70", with each number passed through
                        // StaticHelpers.FormatValue. The complement is computed as 100 minus the
                        // value, so a value above 100 prints a negative second number.
                        return String.Format("↓ {0} ↑ {1}",
                            StaticHelpers.FormatValue(value),
                            StaticHelpers.FormatValue((100 - value)));
                    }
                //No break after return.
                case BalanceTypes.CenterOfMass:
                    {
                        // The sign of the value selects the arrow. Example: -2.5 becomes "← 2.5",
                        // because the absolute value is printed after the left arrow. Exactly 0
                        // prints the number with no arrow.
                        if (value > 0)
                        {
                            return String.Format("→ {0}", StaticHelpers.FormatValue(value));
                        }
                        else if (value < 0)
                        {
                            return String.Format("← {0}", StaticHelpers.FormatValue(Math.Abs(value)));
                        }
                        else
                        {
                            return String.Format("{0}", StaticHelpers.FormatValue(value));
                        }
                    }
                //No break after return, regular format.
                default:
                    {
                        // Every other balance type shows the left share first and the right share
                        // second. Example: 45 gives "← 45 → 55".
                        return String.Format("← {0} → {1}",
                            StaticHelpers.FormatValue(value),
                            StaticHelpers.FormatValue((100 - value)));
                    }

            }
        }



        /// <summary>
        /// Returns the display unit text for a statistic. The languageId is used only where the
        /// unit is a translated word, such as repetitions per minute, points and steps per minute.
        /// All other units are fixed symbols. Unlisted categories and unlisted types within the
        /// nested switches return an empty string rather than throwing.
        /// </summary>
        public static string GetUnit(StatisticCategories category, int statisticTypeId, string languageId)
        {
            switch (category)
            {
                case StatisticCategories.MaximumMuscleActivity:
                    // The translated word for "reps" is joined with a fixed "/min", so only the
                    // first part follows the language.
                    return LanguageUtility.GetText("reps", languageId) + "/min";

                case StatisticCategories.FitnessTest:
                    return LanguageUtility.GetText("point", languageId);

                case StatisticCategories.StepsTest:
                    switch ((StepsTestTypes)statisticTypeId)
                    {
                        case StepsTestTypes.Resistance:
                        case StepsTestTypes.MaxResistance:
                            return "kg";

                        case StepsTestTypes.LeftBodyRightBody:
                        case StepsTestTypes.LeftRightAligned:
                        case StepsTestTypes.LeftRightCrossed:
                        case StepsTestTypes.Forward:
                        case StepsTestTypes.Backwards:
                        case StepsTestTypes.Sideways:
                            return "s";

                        case StepsTestTypes.TPM:
                        case StepsTestTypes.MiddlePosition:
                            return LanguageUtility.GetText("stepsPerMin", languageId);

                        default:
                            return "";
                    }

                case StatisticCategories.MaximumAngle:
                    RangeOfMotionTypes rom = (RangeOfMotionTypes)statisticTypeId;
                    // The holding-distance variants of range of motion measure a distance, not an
                    // angle, so they are reported in centimetres. All other MaximumAngle types are
                    // degrees.
                    if (rom == RangeOfMotionTypes.MaxShoulderFlexionHoldingDistance || rom == RangeOfMotionTypes.MaxShoulderAbductionHoldingDistance || rom == RangeOfMotionTypes.MaxShoulderExtensionHoldingDistance
                        || rom == RangeOfMotionTypes.MaxShoulderFlexionHoldingDistanceSingle || rom == RangeOfMotionTypes.MaxShoulderInward)
                    {
                        return "cm";
                    }
                    return "°";
                case StatisticCategories.Gait:
                    return "BPM";

                case StatisticCategories.StrengthAssessments:
                    StrengthTypes strength = (StrengthTypes)statisticTypeId;
                    switch (strength)
                    {
                        case StrengthTypes.ExtensionToFlexionRatio:
                        case StrengthTypes.MaximumForce:
                            return "psi";

                        case StrengthTypes.MaximumAssistiveForceExt:
                        case StrengthTypes.MaximumAssistiveForceFlex:
                        case StrengthTypes.MaximumAssistiveForceAct:
                        case StrengthTypes.MaximumAssistiveForcePass:
                            return "kg";


                        default:
                            // Any StrengthAssessments type not named above is reported in Nm,
                            // including types added to StrengthTypes later.
                            return "Nm";
                    }

                case StatisticCategories.CogniStrength:
                    return "kg";

                case StatisticCategories.Balancing:
                    return "mm Hg";

                case StatisticCategories.DualTask:
                    return "?";

                case StatisticCategories.RombergBalance:
                    RombergTestTypes rombergTestType = (RombergTestTypes)statisticTypeId;
                    switch (rombergTestType)
                    {
                        case RombergTestTypes.DistanceLeftForward:
                        case RombergTestTypes.DistanceRightForward:
                        case RombergTestTypes.DistanceLeftBackward:
                        case RombergTestTypes.DistanceRightBackward:
                        case RombergTestTypes.SideDeviationDistance:
                        case RombergTestTypes.Circumference:
                            return "cm";

                        case RombergTestTypes.MaximumSpeedLeft:
                        case RombergTestTypes.MaximumSpeedRight:
                        case RombergTestTypes.MaximumSpeedForward:
                        case RombergTestTypes.MaximumSpeedBackward:
                            return "cm/s";

                        case RombergTestTypes.AreaEyesOpen:
                        case RombergTestTypes.AreaEyesClosed:
                            return "cm²";

                        case RombergTestTypes.BalanceAreaRatio:
                        case RombergTestTypes.RatioDeviationTimeLeftSide:
                        case RombergTestTypes.RatioDeviationTimeRightSide:
                        case RombergTestTypes.BalanceAreaFootPrintRatio:
                            // These Romberg ratios are unitless. Unlisted Romberg types also end
                            // with no unit.
                            return "";
                        default:
                            return "";
                    }


                case StatisticCategories.MovingThrough:
                case StatisticCategories.MovingSpeed:
                case StatisticCategories.StrengthTests:
                case StatisticCategories.Strength:
                case StatisticCategories.Flexibility:
                case StatisticCategories.RangeOfMotion:
                case StatisticCategories.StabilityTest:
                case StatisticCategories.InnerStrength:
                    return "%";

                case StatisticCategories.UnterbergerStepping:
                    return "°";

                case StatisticCategories.Balance:
                    // Within Balance only CenterOfMass is a distance. Every other balance type is
                    // a percentage share, which matches the two-sided display in
                    // FormatBalanceValue.
                    if (statisticTypeId == (int)BalanceTypes.CenterOfMass)
                    {
                        return "cm";
                    }
                    return "%";

                case StatisticCategories.Coordination:
                case StatisticCategories.Timer:
                    return "ms";

                case StatisticCategories.GoNoGo:
                    switch ((GoNoGoTestTypes)statisticTypeId)
                    {
                        case GoNoGoTestTypes.CorrectDecision:
                            return "%";
                        case GoNoGoTestTypes.SimpleReaction:
                        case GoNoGoTestTypes.ChoiceReaction:
                            return "ms";
                        case GoNoGoTestTypes.LeftTrials:
                        case GoNoGoTestTypes.RightTrials:
                        case GoNoGoTestTypes.Repetitions:
                        case GoNoGoTestTypes.AdherentReaction:
                            return "";
                        default:
                            return "";
                    }
                case StatisticCategories.FukudaStepping:
                    switch ((FukudaSteppingTestTypes)statisticTypeId)
                    {
                        case FukudaSteppingTestTypes.YesNo:
                            return "";
                        case FukudaSteppingTestTypes.Distance:
                            return "cm";
                        case FukudaSteppingTestTypes.Angle:
                            return "°";
                        default:
                            return "";
                    }
                case StatisticCategories.Supportive:
                    // Supportive statistics are a mixed group of sensor measures, so each type
                    // carries its own unit. Types not listed, for example SyncStatus and
                    // StepClassification, which are nominal, get no unit.
                    switch ((SupportiveOnlyTypes)statisticTypeId)
                    {
                        case SupportiveOnlyTypes.LegBalance:
                        case SupportiveOnlyTypes.TimeTillConsensus:
                        case SupportiveOnlyTypes.AccelerationLLAbsolute:
                        case SupportiveOnlyTypes.AccelerationRLAbsolute:
                        case SupportiveOnlyTypes.AccelerationLAAbsolute:
                        case SupportiveOnlyTypes.AccelerationRAAbsolute:
                        case SupportiveOnlyTypes.SyncQuality:
                        case SupportiveOnlyTypes.RespeckRate:
                            return "%";

                        case SupportiveOnlyTypes.TrunkAngularVelocity:
                        case SupportiveOnlyTypes.ArmBalance:
                            return "cm/s";

                        case SupportiveOnlyTypes.ArmMovedArea:
                            return "cm²";

                        case SupportiveOnlyTypes.TrunkAngle:
                        case SupportiveOnlyTypes.MeanStepHeight:
                        case SupportiveOnlyTypes.MeanStepWidth:
                        case SupportiveOnlyTypes.MeanStepLength:
                        case SupportiveOnlyTypes.MeanStepLengthSuccess:
                            return "cm";

                        case SupportiveOnlyTypes.MVIC_Extension:
                        case SupportiveOnlyTypes.MVIC_Flexion:
                            return "kg";

                        case SupportiveOnlyTypes.GenericSignalECGSignal:
                        case SupportiveOnlyTypes.GenericSignalPotsDebug1:
                        case SupportiveOnlyTypes.MeanSpikeDistTrunkExtension:
                        case SupportiveOnlyTypes.RMSSEMGTrunkExtension:
                        case SupportiveOnlyTypes.StepLengthChange:
                        case SupportiveOnlyTypes.SignalChangeRateTrunkExtension:
                        case SupportiveOnlyTypes.GenericSignalMuscleActivity:
                        case SupportiveOnlyTypes.GenericSignal0To1000:
                        case SupportiveOnlyTypes.GenericEDABL:
                        case SupportiveOnlyTypes.GenericEDABR:
                            return "mV";

                        case SupportiveOnlyTypes.GenericSignalDurationPositiveSteepSlope:
                        case SupportiveOnlyTypes.GenericSignalDurationNegativeSteepSlope:
                        case SupportiveOnlyTypes.GenericSignalDurationPositiveFlatSlope:
                        case SupportiveOnlyTypes.GenericSignalDurationNegativeFlatSlope:
                            return "ms";
                        case SupportiveOnlyTypes.TreadmillBeltSpeed:
                            return "km/h";
                        case SupportiveOnlyTypes.RespeckBreaths:
                            return "spm";
                        default:
                            return "";
                    }
                case StatisticCategories.PronunciationAssessment:
                    PronunciationAssessmentTypes pronunciationAssesmentTypes = (PronunciationAssessmentTypes)statisticTypeId;
                    // PronunciationAssessmentTypes is tested with HasFlag, so a type id may
                    // combine several flags. The score flags are checked first, so an id carrying
                    // both a score flag and SpeechingRate or Hesitation is reported as "%", not
                    // "ms".
                    if (pronunciationAssesmentTypes.HasFlag(PronunciationAssessmentTypes.ProsodyScore) ||
                        pronunciationAssesmentTypes.HasFlag(PronunciationAssessmentTypes.SpeechkitAccuracyScore) ||
                        pronunciationAssesmentTypes.HasFlag(PronunciationAssessmentTypes.IPSAccuracyScore) ||
                        pronunciationAssesmentTypes.HasFlag(PronunciationAssessmentTypes.IPSFluencyScore)
                        )
                    {
                        return "%";
                    }
                    else if (pronunciationAssesmentTypes.HasFlag(PronunciationAssessmentTypes.SpeechingRate) ||
                        pronunciationAssesmentTypes.HasFlag(PronunciationAssessmentTypes.Hesitation))
                    {
                        return "ms";
                    }
                    else
                    {
                        return String.Empty;
                    }

                default:
                    return "";
            }
        }

        /// <summary>
        /// Reads the therapeutic task database from disk on every call, finds the single
        /// TherapeuticTask whose id attribute equals ttId, and passes it to the XElement overload.
        /// Single throws if no task or more than one task has that id. Reading the id as int throws
        /// if a TherapeuticTask element has no id attribute.
        /// </summary>
        public static StatisticCategories GetStatisticCategory(int ttId)
        {
            XElement xTherapeuticTasksDatabase = XElement.Load(PathProvider.TherapeuticTasksDatabasePath);
            XElement xTT = xTherapeuticTasksDatabase.Descendants("TherapeuticTask").Single(e => (int)e.Attribute("id") == ttId);
            return GetStatisticCategory(xTT);
        }

        /// <summary>
        /// Reads only the first Category element under Categories. An explicit statisticsCategory
        /// attribute wins over the category id. Without it, the category id itself is taken as the
        /// statistics category number, so both attributes must use StatisticCategories numbering.
        /// </summary>
        public static StatisticCategories GetStatisticCategory(XElement xTT)
        {
            // get statistics category
            XElement categoryNode = xTT.Element("Categories").Element("Category");
            // Checking the attribute for null first is needed because the explicit int conversion
            // of a missing XAttribute throws.
            if (categoryNode.Attribute("statisticsCategory") == null)
            {
                return (StatisticCategories)(int)categoryNode.Attribute("id"); //If statisticsCategory not set, then category is normal.
            }
            return (StatisticCategories)(int)categoryNode.Attribute("statisticsCategory");
        }

        /// <summary>
        /// Picks the scores that may feed a representative value. The result is always a new list,
        /// so callers can change it without touching the input. Empty input gives an empty list.
        /// For InnerStrength only the most recent score counts, so earlier attempts do not affect
        /// the result.
        /// </summary>
        public static List<double> GetScoresValidForRepresentativeValueCalculations(StatisticCategories categoryType, List<double> scores)
        {
            if (scores.Count == 0)
                return new List<double>();

            if (categoryType == StatisticCategories.InnerStrength)
                return new List<double> { scores.Last() };
            else
                return scores.ToList();
        }

        /// <summary>
        /// Calculates the representative value depending on the statistic category.
        /// This value is used to determine the colored value categories in statistic diagrams.
        /// </summary>
        /// <param name="categoryType">The statistics category to be calculated for</param>
        /// <param name="scores">Scores of statistics values</param>
        /// <returns>The representative value</returns>
        public static double GetRepresentativeValue(StatisticCategories categoryType, int statisticTypeId, List<double> scores)
        {
            // An empty list gives NaN, which the formatters show as "-". This check must come
            // before the switch because Min, Max, Average and Last throw on an empty sequence.
            if (scores.Count == 0)
                return double.NaN;

            // The method lookup can itself throw ArgumentException for an undefined category/type
            // pair, so this method throws in that case too, even when scores are present.
            CalculationMethods representativeValueMethod = GetRepresentativeValueCalculationMethod(categoryType, statisticTypeId);
            switch (representativeValueMethod)
            {
                case CalculationMethods.Min:
                    return scores.Min();
                case CalculationMethods.Max:
                    return scores.Max();
                case CalculationMethods.Average:
                    return scores.Average();
                case CalculationMethods.Sum:
                    return scores.Sum();
                case CalculationMethods.Last:
                    return scores.Last();
                case CalculationMethods.Mode:
                    // Mode groups equal values and takes the largest group. GroupBy keeps
                    // first-occurrence order and OrderByDescending is stable, so ties go to the
                    // value that appears first. Example: {3, 1, 3, 1, 2} gives groups 3×2, 1×2,
                    // 2×1, and the result is 3. Equality is exact double equality.
                    return scores.GroupBy(s => s).OrderByDescending(group => group.Count()).First().Key;
                case CalculationMethods.None: //Can not be displayed
                    return double.NaN;
                default:
                    throw new ArgumentException(String.Format("Calculation method type: {0} not supported.", representativeValueMethod));
            }
        }

        /// <summary>
        /// Gets the representative value calculation method for a statistic.
        /// The representative value is used to determine the colored value categories in statistic diagrams.
        /// </summary>
        /// <param name="statisticCategory">The statistics category</param>
        /// <returns>The calculation method</returns>
        public static CalculationMethods GetRepresentativeValueCalculationMethod(StatisticCategories statisticCategory, int statisticTypeId)
        {
            // Returns the reduction rule that GetRepresentativeValue applies to a list of scores.
            // Most categories have one fixed rule. MaximumAngle, StrengthAssessments, Supportive,
            // UnterbergerStepping and FukudaStepping decide per type id. Any pair without a rule
            // throws ArgumentException, and so does every caller that goes through this method,
            // including GetFullDescription.
            switch (statisticCategory)
            {
                case StatisticCategories.MaximumAngle:
                    RangeOfMotionTypes rom = (RangeOfMotionTypes)statisticTypeId;
                    // The two impulse-like shoulder measures are averaged, while every other angle
                    // takes its best (maximum) attempt. IsImpulse and GetRelativeLogoPath single
                    // out the same pair.
                    if (rom == RangeOfMotionTypes.MaxShoulderInward || rom == RangeOfMotionTypes.MaxShoulderFlexionHoldingDistanceSingle)
                    {
                        return CalculationMethods.Average;
                    }

                    return CalculationMethods.Max;

                case StatisticCategories.Gait:
                case StatisticCategories.Balancing:
                case StatisticCategories.Timer:
                case StatisticCategories.CogniStrength:
                    return CalculationMethods.Max;

                case StatisticCategories.Coordination:
                case StatisticCategories.MaximumMuscleActivity:
                case StatisticCategories.Balance:
                case StatisticCategories.MovingThrough:
                case StatisticCategories.MovingSpeed:
                case StatisticCategories.StrengthTests:
                case StatisticCategories.Strength:
                case StatisticCategories.Flexibility:
                case StatisticCategories.MuscleStrengthAssessment:
                case StatisticCategories.RangeOfMotion:
                case StatisticCategories.RombergBalance:
                case StatisticCategories.StabilityTest:
                case StatisticCategories.StepsTest:
                case StatisticCategories.GoNoGo:
                case StatisticCategories.InnerStrength:
                    return CalculationMethods.Average;

                case StatisticCategories.FitnessTest:
                case StatisticCategories.PronunciationAssessment:
                    return CalculationMethods.Last;

                // not visible in statistic diagram
                case StatisticCategories.SpeedTest:
                case StatisticCategories.StatisticTest:
                case StatisticCategories.Pillar:
                case StatisticCategories.DualTask:
                case StatisticCategories.DynamicRomberg:
                case StatisticCategories.Unknown:
                    // None makes GetRepresentativeValue return NaN, so these categories produce no
                    // representative value.
                    return CalculationMethods.None;

                case StatisticCategories.StrengthAssessments:
                    StrengthTypes strengthType = (StrengthTypes)statisticTypeId;
                    // The flexion/extension ratio uses the minimum, which matches
                    // IsLowerValueBetter reporting this type as lower-is-better.
                    if (strengthType == StrengthTypes.ExtensionToFlexionRatio)
                    {
                        return CalculationMethods.Min;
                    }
                    // Uses a numeric range of StrengthTypes, so it depends on every member between
                    // MVIC and MaximumAssistiveForcePass being declared in that order. A new type
                    // added inside that range also gets Max, and one added outside it throws.
                    if (strengthType >= StrengthTypes.MVIC && strengthType <= StrengthTypes.MaximumAssistiveForcePass)
                    {
                        return CalculationMethods.Max;
                    }
                    throw new ArgumentException(String.Format("CalculationMethod for statistic {0} type: {1} not defined", statisticCategory, statisticTypeId));
                case StatisticCategories.Supportive:
                    SupportiveOnlyTypes supportiveStatisticType = (SupportiveOnlyTypes)statisticTypeId;
                    switch (supportiveStatisticType)
                    {
                        case SupportiveOnlyTypes.LegBalance:
                        case SupportiveOnlyTypes.IsometricHipExtension:
                        case SupportiveOnlyTypes.IsometricKneeExtension:
                        case SupportiveOnlyTypes.UnknownMeasurement:
                        case SupportiveOnlyTypes.TimeTillConsensus:
                        case SupportiveOnlyTypes.MeanStepHeight:
                        case SupportiveOnlyTypes.MeanStepWidth:
                        case SupportiveOnlyTypes.MVIC_Extension:
                        case SupportiveOnlyTypes.MVIC_Flexion:
                        case SupportiveOnlyTypes.AccelerationLAAbsolute:
                        case SupportiveOnlyTypes.AccelerationRAAbsolute:
                        case SupportiveOnlyTypes.TrunkAngularVelocity:
                        case SupportiveOnlyTypes.ArmBalance:
                        case SupportiveOnlyTypes.ArmMovedArea:
                        case SupportiveOnlyTypes.TreadmillBeltSpeed:
                        case SupportiveOnlyTypes.RespeckRate:
                        case SupportiveOnlyTypes.RespeckBreaths:
                            return CalculationMethods.Average;
                        case SupportiveOnlyTypes.UnloadDiffLeft:
                        case SupportiveOnlyTypes.UnloadDiffRight:
                        case SupportiveOnlyTypes.TrunkAngle:
                        case SupportiveOnlyTypes.ForceRacesPlot:
                        case SupportiveOnlyTypes.StepClassification:
                        case SupportiveOnlyTypes.AccelerationLLAbsolute:
                        case SupportiveOnlyTypes.AccelerationRLAbsolute:
                        case SupportiveOnlyTypes.StepPerMinRight:
                        case SupportiveOnlyTypes.StepAsymPerLeft:
                        case SupportiveOnlyTypes.StepAsymPerRight:
                            // Summed types accumulate across scores, so the representative value
                            // grows with the number of scores instead of staying in the range of a
                            // single score.
                            return CalculationMethods.Sum;
                        case SupportiveOnlyTypes.GenericSignalDurationPositiveSteepSlope:
                        case SupportiveOnlyTypes.GenericSignalDurationNegativeSteepSlope:
                        case SupportiveOnlyTypes.GenericSignalDurationPositiveFlatSlope:
                        case SupportiveOnlyTypes.GenericSignalDurationNegativeFlatSlope:
                            return CalculationMethods.Average;
                        case SupportiveOnlyTypes.MeanStepLength:
                        case SupportiveOnlyTypes.MeanStepLengthSuccess:
                        case SupportiveOnlyTypes.RombergForceAreaEO:
                        case SupportiveOnlyTypes.RombergForceAreaEC:
                            return CalculationMethods.Last;
                        case SupportiveOnlyTypes.GenericSignalDisplacement:
                        case SupportiveOnlyTypes.GenericSignalECGSignal:
                        case SupportiveOnlyTypes.GenericSignalPotsDebug1:
                        case SupportiveOnlyTypes.MeanSpikeDistTrunkExtension:
                        case SupportiveOnlyTypes.RMSSEMGTrunkExtension:
                        case SupportiveOnlyTypes.StepLengthChange:
                        case SupportiveOnlyTypes.SignalChangeRateTrunkExtension:
                        case SupportiveOnlyTypes.GenericSignalMuscleActivity:
                        case SupportiveOnlyTypes.GenericSignal0To1000:
                        case SupportiveOnlyTypes.GenericEDABL:
                        case SupportiveOnlyTypes.GenericEDABR:
                        case SupportiveOnlyTypes.GenericSignalMuscleActivityAdditionalScore:
                        case SupportiveOnlyTypes.GenericEngines0To1000AdditionalScore:
                        case SupportiveOnlyTypes.GenericSignalDisplacementAdditionalScore:
                            // Raw signal streams and their additional scores have no
                            // representative value.
                            return CalculationMethods.None;
                        case SupportiveOnlyTypes.SyncQuality:
                            return CalculationMethods.Min;
                        case SupportiveOnlyTypes.SyncStatus:
                            // SyncStatus is nominal (GetNominalValueDescription maps 0–4 to color
                            // names), so the most frequent code is taken. An average of the codes
                            // would have no meaning.
                            return CalculationMethods.Mode;
                        default:
                            // The Supportive switch has no fallback, so each new
                            // SupportiveOnlyTypes member needs a case here or every
                            // representative-value and full-description request for it throws.
                            throw new ArgumentException(String.Format("CalculationMethod for statistic {0} type: {1} not defined", statisticCategory, statisticTypeId));
                    }
                case StatisticCategories.UnterbergerStepping:
                    UnterbergerTestTypes unterbergerStatisticType = (UnterbergerTestTypes)statisticTypeId;
                    switch (unterbergerStatisticType)
                    {
                        case UnterbergerTestTypes.AngleAvg:
                            return CalculationMethods.Average;

                        case UnterbergerTestTypes.AngleDetail:
                            return CalculationMethods.Last;

                        default:
                            throw new ArgumentException(String.Format("CalculationMethod for statistic {0} type: {1} not defined", statisticCategory, statisticTypeId));
                    }

                case StatisticCategories.FukudaStepping:
                    FukudaSteppingTestTypes FukudaSteppingStatisticType = (FukudaSteppingTestTypes)statisticTypeId;
                    switch (FukudaSteppingStatisticType)
                    {
                        case FukudaSteppingTestTypes.YesNo:
                            return CalculationMethods.Sum;

                        case FukudaSteppingTestTypes.Distance:
                            return CalculationMethods.Average;

                        case FukudaSteppingTestTypes.Angle:
                            return CalculationMethods.Last;

                        default:
                            throw new ArgumentException(String.Format("CalculationMethod for statistic {0} type: {1} not defined", statisticCategory, statisticTypeId));
                    }
                default:
                    throw new ArgumentException(String.Format("CalculationMethod for statistic {0} type: {1} not defined", statisticCategory, statisticTypeId));
            }

        }

        /// <summary>
        /// Tells which direction counts as improvement for a statistic. Unlisted categories and
        /// types default to higher-is-better (false). Entire categories are lower-is-better for
        /// Coordination, Balance, Gait, Balancing, RombergBalance and UnterbergerStepping. Others
        /// decide per type.
        /// </summary>
        public static bool IsLowerValueBetter(StatisticCategories category, int statisticTypeId)
        {
            switch (category)
            {
                case StatisticCategories.MaximumAngle:
                    RangeOfMotionTypes rom = (RangeOfMotionTypes)statisticTypeId;
                    if (rom == RangeOfMotionTypes.MaxShoulderFlexionHoldingDistanceSingle)
                    {
                        return true;
                    }
                    return false;
                case StatisticCategories.Coordination:
                case StatisticCategories.Balance:
                case StatisticCategories.Gait:
                case StatisticCategories.Balancing:
                case StatisticCategories.RombergBalance:
                case StatisticCategories.UnterbergerStepping:
                    return true;
                case StatisticCategories.StrengthAssessments:
                    StrengthTypes strengthType = (StrengthTypes)statisticTypeId;
                    if (strengthType == StrengthTypes.ExtensionToFlexionRatio)
                    {
                        return true;
                    }
                    return false;
                case StatisticCategories.StabilityTest:
                    StabilityTestTypes testType = (StabilityTestTypes)statisticTypeId;
                    // StabilityTest is the reverse of most categories: every type counts as
                    // lower-is-better except LeftSideTime.
                    if (testType == StabilityTestTypes.LeftSideTime)
                    {
                        return false;
                    }
                    return true;
                case StatisticCategories.GoNoGo:
                    GoNoGoTestTypes goNoGoTestType = (GoNoGoTestTypes)statisticTypeId;
                    switch (goNoGoTestType)
                    {
                        case GoNoGoTestTypes.SimpleReaction:
                        case GoNoGoTestTypes.LeftTrials:
                        case GoNoGoTestTypes.ChoiceReaction:
                        case GoNoGoTestTypes.RightTrials:
                        case GoNoGoTestTypes.AdherentReaction:
                            return true;
                        case GoNoGoTestTypes.CorrectDecision:
                        case GoNoGoTestTypes.Repetitions:
                        default:
                            // CorrectDecision and Repetitions are listed with the default on
                            // purpose to show they count as higher-is-better, like any other
                            // GoNoGo type.
                            return false;
                    }
                case StatisticCategories.FukudaStepping:
                    FukudaSteppingTestTypes FukudaSteppingStatisticType = (FukudaSteppingTestTypes)statisticTypeId;
                    switch (FukudaSteppingStatisticType)
                    {
                        case FukudaSteppingTestTypes.YesNo:
                            return false;

                        case FukudaSteppingTestTypes.Distance:
                        case FukudaSteppingTestTypes.Angle:
                            return true;

                        default:
                            return false;
                    }
                case StatisticCategories.Supportive:
                    SupportiveOnlyTypes supportiveStatisticType = (SupportiveOnlyTypes)statisticTypeId;
                    switch (supportiveStatisticType)
                    {
                        case SupportiveOnlyTypes.TimeTillConsensus:
                        case SupportiveOnlyTypes.MeanStepHeight:
                        case SupportiveOnlyTypes.MeanStepWidth:
                        case SupportiveOnlyTypes.MeanStepLength:
                        case SupportiveOnlyTypes.MeanStepLengthSuccess:
                        case SupportiveOnlyTypes.RombergForceAreaEO:
                        case SupportiveOnlyTypes.RombergForceAreaEC:
                            return true;

                        default:
                            return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Looks up the display name in the statistics database. The category must exist exactly
        /// once, or Single throws. If the category has no Statistic entry with this type id, the
        /// category's own Name is used instead, so unknown type ids still get a readable label. The
        /// name element is turned into text by StaticHelpers.ConvertTagsToName using the dialog
        /// service, with " | " as the separator it is given.
        /// </summary>
        public static string GetName(StatisticCategories statisticCategory, int statisticType)
        {
            IDialogService dialogService = InstanceFactory.GetInstance<IDialogService>();
            XElement xCategory = SystemHelpers.GetStatisticsDatabase().Elements("Category").Single(e => (int)e.Attribute("id") == (int)statisticCategory);
            XElement xStatistic = xCategory.Element("Statistics").Elements("Statistic").SingleOrDefault(e => (int)e.Attribute("id") == statisticType);
            XElement xName = null;

            if (xStatistic == null)
            {
                xName = xCategory.Element("Name");
            }
            else
            {
                xName = xStatistic.Element("Name");
            }

            return StaticHelpers.ConvertTagsToName(xName, dialogService, " | ");
        }

        /// <summary>
        /// Convenience overload that takes the language from the current IDialogService, so callers
        /// do not need to pass a language id.
        /// </summary>
        public static string GetUnit(StatisticCategories category, int statisticTypeId)
        {
            IDialogService dialogService = InstanceFactory.GetInstance<IDialogService>();
            return StatisticHelpers.GetUnit(category, statisticTypeId, dialogService.LanguageId);
        }

        /// <summary>
        /// Builds a one-line label for a statistic from its name, unit and calculation method. The
        /// calculation method is looked up before the single-value test, so a pair without a
        /// defined method throws here even though the multi-value format below does not use it.
        /// </summary>
        public static string GetFullDescription(StatisticCategories statisticCategory, int statisticType)
        {
            IDialogService dialogService = InstanceFactory.GetInstance<IDialogService>();
            string name = StatisticHelpers.GetName(statisticCategory, statisticType);
            string unit = StatisticHelpers.GetUnit(statisticCategory, statisticType, dialogService.LanguageId);
            CalculationMethods representativeValueCalculationMethod = StatisticHelpers.GetRepresentativeValueCalculationMethod(statisticCategory, statisticType);

            if (StatisticHelpers.IsSingleValue(statisticCategory, statisticType))
            {
                // For these five single-value categories the label adds the translated word
                // "accuracy" and always prints the unit in brackets, even when the unit is empty.
                if (statisticCategory == StatisticCategories.MovingSpeed || statisticCategory == StatisticCategories.StrengthTests || statisticCategory == StatisticCategories.Strength || statisticCategory == StatisticCategories.Flexibility || statisticCategory == StatisticCategories.RangeOfMotion)
                {
                    return String.Format("{0} ({1} {2}) [{3}]", name, representativeValueCalculationMethod, dialogService.GetText("accuracy"), unit);
                }
                else
                {
                    // Other single-value statistics show the method name, for example "Name
                    // (Average) [cm]". The bracket is left out when there is no unit.
                    return String.Format("{0} ({1}){2}", name, representativeValueCalculationMethod, String.IsNullOrEmpty(unit) ? "" : String.Format(" [{0}]", unit));
                }
            }

            // Multi-value statistics show the numeric category and type instead of the method.
            // Example: category value 7, type 3, unit "cm" gives "Name (7_3) [cm]".
            return String.Format("{0} ({1}_{2}){3}", name, (int)statisticCategory, statisticType, string.IsNullOrEmpty(unit) ? "" : String.Format(" [{0}]", unit));
        }

        /// <summary>
        /// Extension method that turns a stored number of a nominal statistic into its text label.
        /// It accepts only pairs that IsNominal approves and handles three kinds: yes/no values,
        /// pronunciation error types and the SyncStatus color codes. A nominal statistic whose
        /// value has no label throws the same "not nominal" ArgumentException, so the message does
        /// not tell a wrong statistic apart from an out-of-range value.
        /// </summary>
        public static string GetNominalValueDescription(this StatisticCategories category, int statisticTypeId, double value)
        {
            if (!IsNominal(category, statisticTypeId))
                throw new ArgumentException("Statistic is not nominal");

            if (IsYesNoValue(category, statisticTypeId))
            {
                return StaticHelpers.ConvertToYesNo(value);
            }

            if (category == StatisticCategories.PronunciationAssessment)
            {
                PronunciationAssessmentTypes pronunciationTypes = (PronunciationAssessmentTypes)statisticTypeId;

                // For error-type statistics the value is an error code. It is cast to
                // PronunciationAssessmentErrorType and printed by enum name, so a code with no
                // enum member prints as its number.
                if (pronunciationTypes.HasFlag(PronunciationAssessmentTypes.ErrorType))
                {
                    PronunciationAssessmentErrorType errorType = (PronunciationAssessmentErrorType)value;

                    return errorType.ToString();
                }
            }

            // SyncStatus codes 0 to 4 map to color names by exact comparison. A non-integer or
            // out-of-range value falls through to the exception below.
            if (category == StatisticCategories.Supportive && statisticTypeId == (int)SupportiveOnlyTypes.SyncStatus)
            {
                if (value == 0)
                    return "Black";
                if (value == 1)
                    return "Yellow";
                if (value == 2)
                    return "Green";
                if (value == 3)
                    return "Blue";
                if (value == 4)
                    return "Pink";
            }

            throw new ArgumentException("Statistic is not nominal");
        }

        /// <summary>
        /// Gives the id under which statistics are drawn together in one chart. By default it is
        /// the category value plus the type value, so each statistic stands alone. Related types
        /// return the same id by adding a shared representative member instead of their own type.
        /// Two fixed ids join statistics across categories. Coordination, and categories not
        /// listed, return only the category value, so all their types share one group.
        /// </summary>
        public static int GetGroupingId(StatisticCategories statisticCategory, int statisticType)
        {
            switch (statisticCategory)
            {
                case StatisticCategories.Supportive:
                    switch (statisticType)
                    {
                        case (int)SupportiveOnlyTypes.StepAsymPerLeft:
                        case (int)SupportiveOnlyTypes.StepAsymPerRight:
                            // Left and right step asymmetry both add StepAsymPerLeft, so both
                            // sides land in one group. Example: category value C gives C +
                            // StepAsymPerLeft for either side.
                            return (int)statisticCategory + (int)SupportiveOnlyTypes.StepAsymPerLeft;

                        case (int)SupportiveOnlyTypes.GenericSignalECGSignal:
                        case (int)SupportiveOnlyTypes.GenericSignalPotsDebug1:
                        case (int)SupportiveOnlyTypes.MeanSpikeDistTrunkExtension:
                        case (int)SupportiveOnlyTypes.RMSSEMGTrunkExtension:
                        case (int)SupportiveOnlyTypes.StepLengthChange:
                        case (int)SupportiveOnlyTypes.SignalChangeRateTrunkExtension:
                            // The same six signal types that IsECG recognizes are grouped under
                            // the ECG signal member, so they always share a chart.
                            return (int)statisticCategory + (int)SupportiveOnlyTypes.GenericSignalECGSignal;
                        case (int)SupportiveOnlyTypes.GenericSignalMuscleActivity:
                        case (int)SupportiveOnlyTypes.GenericSignal0To1000:
                        case (int)SupportiveOnlyTypes.GenericEDABL:
                        case (int)SupportiveOnlyTypes.GenericEDABR:
                            return (int)statisticCategory + (int)SupportiveOnlyTypes.GenericSignalMuscleActivity;
                        case (int)SupportiveOnlyTypes.GenericSignalDurationPositiveSteepSlope:
                        case (int)SupportiveOnlyTypes.GenericSignalDurationNegativeSteepSlope:
                        case (int)SupportiveOnlyTypes.GenericSignalDurationPositiveFlatSlope:
                        case (int)SupportiveOnlyTypes.GenericSignalDurationNegativeFlatSlope:
                            // Slope durations are in ms, like the GoNoGo reaction times that also
                            // return this id, so they share one grouping.
                            return MillisecondsGroupingId;
                        case (int)SupportiveOnlyTypes.MeanStepLength:
                        case (int)SupportiveOnlyTypes.MeanStepLengthSuccess:
                            return (int)statisticCategory + (int)SupportiveOnlyTypes.MeanStepLength;
                        default:
                            return (int)statisticCategory + statisticType;
                    }
                case StatisticCategories.GoNoGo:
                    switch (statisticType)
                    {
                        case (int)GoNoGoTestTypes.SimpleReaction:
                        case (int)GoNoGoTestTypes.ChoiceReaction:
                            return MillisecondsGroupingId;

                        case (int)GoNoGoTestTypes.LeftTrials:
                        case (int)GoNoGoTestTypes.RightTrials:
                        case (int)GoNoGoTestTypes.Repetitions:
                        case (int)GoNoGoTestTypes.AdherentReaction:
                            return SharedLineViewGroupingId;
                        default:
                            return (int)statisticCategory + statisticType;
                    }
                case StatisticCategories.FukudaStepping:
                    if (statisticType == (int)FukudaSteppingTestTypes.Angle)
                        return SharedLineViewGroupingId;
                    else
                        return (int)statisticCategory;
                case StatisticCategories.Coordination:
                    return (int)statisticCategory;
                case StatisticCategories.RombergBalance:
                    switch (statisticType)
                    {
                        case (int)RombergTestTypes.MaximumSpeedLeft:
                        case (int)RombergTestTypes.MaximumSpeedRight:

                            // Each Romberg pair is keyed on its second member, so both directions
                            // of a measure, such as left and right maximum speed, get the same id.
                            return (int)statisticCategory + (int)RombergTestTypes.MaximumSpeedRight;
                        case (int)RombergTestTypes.MaximumSpeedForward:
                        case (int)RombergTestTypes.MaximumSpeedBackward:

                            return (int)statisticCategory + (int)RombergTestTypes.MaximumSpeedBackward;
                        case (int)RombergTestTypes.DistanceLeftForward:
                        case (int)RombergTestTypes.DistanceRightForward:

                            return (int)statisticCategory + (int)RombergTestTypes.DistanceRightForward;
                        case (int)RombergTestTypes.DistanceLeftBackward:
                        case (int)RombergTestTypes.DistanceRightBackward:

                            return (int)statisticCategory + (int)RombergTestTypes.DistanceRightBackward;
                        case (int)RombergTestTypes.AreaEyesOpen:
                        case (int)RombergTestTypes.AreaEyesClosed:

                            return (int)statisticCategory + (int)RombergTestTypes.AreaEyesClosed;

                        case (int)RombergTestTypes.SideDeviationDistance:
                        case (int)RombergTestTypes.Circumference:

                            return (int)statisticCategory + (int)RombergTestTypes.Circumference;

                        default:
                            return (int)statisticCategory + statisticType;
                    }
                case StatisticCategories.DualTask:
                    return (int)statisticCategory + statisticType;
                case StatisticCategories.PronunciationAssessment:
                    PronunciationAssessmentTypes pronunciationTypes = (PronunciationAssessmentTypes)statisticType;
                    // The flag checks run from phoneme up to free speech, and the first matching
                    // flag wins. A type id carrying several category flags is grouped at the
                    // finest level it has. An id with none of them falls back to the bare category
                    // value.
                    if (pronunciationTypes.HasFlag(PronunciationAssessmentTypes.CategoryPhoneme))
                    {
                        return (int)statisticCategory + (int)PronunciationAssessmentTypes.CategoryPhoneme;
                    }
                    if (pronunciationTypes.HasFlag(PronunciationAssessmentTypes.CategorySyllable))
                    {
                        return (int)statisticCategory + (int)PronunciationAssessmentTypes.CategorySyllable;
                    }
                    if (pronunciationTypes.HasFlag(PronunciationAssessmentTypes.CategoryWord))
                    {
                        return (int)statisticCategory + (int)PronunciationAssessmentTypes.CategoryWord;
                    }
                    if (pronunciationTypes.HasFlag(PronunciationAssessmentTypes.CategorySentence))
                    {
                        return (int)statisticCategory + (int)PronunciationAssessmentTypes.CategorySentence;
                    }
                    if (pronunciationTypes.HasFlag(PronunciationAssessmentTypes.CategoryParagraph))
                    {
                        return (int)statisticCategory + (int)PronunciationAssessmentTypes.CategoryParagraph;
                    }
                    if (pronunciationTypes.HasFlag(PronunciationAssessmentTypes.CategoryFreeSpeech))
                    {
                        return (int)statisticCategory + (int)PronunciationAssessmentTypes.CategoryFreeSpeech;
                    }
                    return (int)statisticCategory;

                default:
                    return (int)statisticCategory;
            }
        }

        /// <summary>
        /// True only for the six Supportive signal types listed. Other categories always give
        /// false, whatever the type id.
        /// </summary>
        public static bool IsECG(StatisticCategories statisticCategory, int statisticType)
        {
            return statisticCategory == StatisticCategories.Supportive && (statisticType == (int)SupportiveOnlyTypes.GenericSignalECGSignal
                || statisticType == (int)SupportiveOnlyTypes.GenericSignalPotsDebug1 || statisticType == (int)SupportiveOnlyTypes.MeanSpikeDistTrunkExtension
                || statisticType == (int)SupportiveOnlyTypes.SignalChangeRateTrunkExtension || statisticType == (int)SupportiveOnlyTypes.RMSSEMGTrunkExtension
                || statisticType == (int)SupportiveOnlyTypes.StepLengthChange);
        }

        /// <summary>
        /// Tells whether a statistic is shown as a single value rather than as a series. Unlisted
        /// categories and unlisted types default to true. GetFullDescription uses this to choose
        /// its label format.
        /// </summary>
        public static bool IsSingleValue(StatisticCategories statisticCategory, int statisticType)
        {
            switch (statisticCategory)
            {
                case StatisticCategories.MaximumAngle:
                case StatisticCategories.Balance:
                case StatisticCategories.Gait:
                case StatisticCategories.CogniStrength:
                case StatisticCategories.Timer:
                case StatisticCategories.FitnessTest:
                case StatisticCategories.StabilityTest:
                    return false;
                case StatisticCategories.RombergBalance:
                    RombergTestTypes rombergTestType = (RombergTestTypes)statisticType;
                    // Uses a numeric range of RombergTestTypes, so it depends on the declaration
                    // order from AreaEyesOpen to BalanceAreaFootPrintRatio. A member added inside
                    // that range becomes single-value as well.
                    if (rombergTestType >= RombergTestTypes.AreaEyesOpen && rombergTestType <= RombergTestTypes.BalanceAreaFootPrintRatio)
                    {
                        return true;
                    }
                    return false;
                case StatisticCategories.Supportive:
                    switch ((SupportiveOnlyTypes)statisticType)
                    {
                        case SupportiveOnlyTypes.TrunkAngle:
                        case SupportiveOnlyTypes.TimeTillConsensus:
                        case SupportiveOnlyTypes.StepClassification:
                        case SupportiveOnlyTypes.ArmMovedArea:
                            return true;
                        default:
                            return false;
                    }
                case StatisticCategories.GoNoGo:
                    switch ((GoNoGoTestTypes)statisticType)
                    {
                        case GoNoGoTestTypes.SimpleReaction:
                        case GoNoGoTestTypes.ChoiceReaction:
                            return false;
                        case GoNoGoTestTypes.LeftTrials:
                        case GoNoGoTestTypes.RightTrials:
                        case GoNoGoTestTypes.Repetitions:
                        case GoNoGoTestTypes.AdherentReaction:
                        case GoNoGoTestTypes.CorrectDecision:
                            return true;
                        default:
                            return true;
                    }
                case StatisticCategories.FukudaStepping:
                    switch ((FukudaSteppingTestTypes)statisticType)
                    {
                        case FukudaSteppingTestTypes.YesNo:
                            return true;
                        case FukudaSteppingTestTypes.Distance:
                            return true;
                        case FukudaSteppingTestTypes.Angle:
                            return false;
                        default:
                            return true;
                    }
                default:
                    return true;
            }
        }

        /// <summary>
        /// A statistic is nominal if it is yes/no, if it is Supportive SyncStatus, or if it is a
        /// pronunciation type carrying the ErrorType flag. GetNominalValueDescription accepts
        /// exactly this set, so the two methods must be changed together.
        /// </summary>
        public static bool IsNominal(StatisticCategories category, int statisticTypeId)
        {
            if (IsYesNoValue(category, statisticTypeId))
                return true;

            if (category == StatisticCategories.Supportive)
            {
                // Any other Supportive type returns false here, because the yes/no check above has
                // already handled StepClassification.
                return statisticTypeId == (int)SupportiveOnlyTypes.SyncStatus;
            }

            if (category == StatisticCategories.PronunciationAssessment)
            {
                PronunciationAssessmentTypes pronunciationTypes = (PronunciationAssessmentTypes)statisticTypeId;

                return pronunciationTypes.HasFlag(PronunciationAssessmentTypes.ErrorType);
            }

            return false;
        }

        /// <summary>
        /// Only two statistics are yes/no: Supportive StepClassification and FukudaStepping YesNo.
        /// Their values are converted by StaticHelpers.ConvertToYesNo.
        /// </summary>
        public static bool IsYesNoValue(StatisticCategories category, int statisticTypeId)
        {
            switch (category)
            {
                case StatisticCategories.Supportive:
                    if (statisticTypeId == (int)SupportiveOnlyTypes.StepClassification)
                    {
                        return true;
                    }
                    return false;
                case StatisticCategories.FukudaStepping:
                    if (statisticTypeId == (int)FukudaSteppingTestTypes.YesNo)
                    {
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tells whether a statistic counts as an impulse-type measure. Only the listed
        /// MaximumAngle, Supportive and GoNoGo types return true; everything else is false.
        /// </summary>
        public static bool IsImpulse(StatisticCategories category, int statisticTypeId)
        {
            switch (category)
            {
                case StatisticCategories.MaximumAngle:
                    RangeOfMotionTypes rom = (RangeOfMotionTypes)statisticTypeId;
                    if (rom == RangeOfMotionTypes.MaxShoulderFlexionHoldingDistanceSingle || rom == RangeOfMotionTypes.MaxShoulderInward)
                    {
                        return true;
                    }
                    return false;
                case StatisticCategories.Coordination:
                // Coordination shares the Supportive switch, so its type id is read as a
                // SupportiveOnlyTypes value, and the result depends on whether that number matches
                // one of the listed Supportive members.
                case StatisticCategories.Supportive:
                    switch ((SupportiveOnlyTypes)statisticTypeId)
                    {
                        case SupportiveOnlyTypes.GenericSignalDurationPositiveSteepSlope:
                        case SupportiveOnlyTypes.GenericSignalDurationNegativeSteepSlope:
                        case SupportiveOnlyTypes.GenericSignalDurationPositiveFlatSlope:
                        case SupportiveOnlyTypes.GenericSignalDurationNegativeFlatSlope:
                        case SupportiveOnlyTypes.SyncStatus:
                            return true;
                        default:
                            return false;
                    }
                case StatisticCategories.GoNoGo:
                    switch ((GoNoGoTestTypes)statisticTypeId)
                    {
                        case GoNoGoTestTypes.SimpleReaction:
                        case GoNoGoTestTypes.ChoiceReaction:
                            return true;
                        case GoNoGoTestTypes.LeftTrials:
                        case GoNoGoTestTypes.RightTrials:
                        case GoNoGoTestTypes.AdherentReaction:
                        case GoNoGoTestTypes.CorrectDecision:
                        default:
                            return false;
                    }
                default:
                    return false;
            }
        }

        public static bool HasLogo(string logoPath)
        {
            // A path ending in "empty.png" counts as no logo, so logo paths must be checked
            // against this suffix, not by file existence. A null path throws, because EndsWith is
            // called on it.
            return !logoPath.EndsWith("empty.png");
        }

        /// <summary>
        /// The unit of the category's values, the same for all its statistic types (leg loads).
        /// </summary>
        public static string GetUnit(StatisticCategories category)
        {
            // Calls the full lookup with type id 0. Categories whose unit does not depend on the
            // type get their normal unit, while categories that branch on the type return whatever
            // their switch gives for 0.
            return GetUnit(category, 0);
        }
    }
}
