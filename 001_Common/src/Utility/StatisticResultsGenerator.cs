/*
 * Produces altered statistic values from real ones. GetParams decides, from a statistic's
 * category, type id and a requested accuracy, whether to leave the value alone, the lowest random
 * noise percentage, a scale percentage, whether to truncate to an integer and whether lower values
 * are better; GenerateValue then applies those settings. Nominal statistics, as judged by
 * StatisticHelpers, come back unchanged. All randomness comes from one shared static Random, so
 * results differ between runs.
 */
using Evvanor.VR.Shared;
using System;

namespace Evvanor.Common.Utility
{
	public static class StatisticResultsGenerator
	{
		/// <summary>
		/// Settings read by GenerateValue; NoiseRange is the lowest random percentage and
		/// ScaleRange a percentage of the value.
		/// </summary>
		public class Params
		{
			public bool DoNotModify { get; set; }
			public int NoiseRange { get; set; }
			public int ScaleRange { get; set; }
			public bool CutToInteger { get; set; }	// only for QA purposes
			public bool IsLowerValueBetter { get; set; }
		}

		/// <summary>
		/// Seeded once per process from the current tick count cast to int.
		/// </summary>
		private static Random random = new Random((int)DateTime.Now.Ticks);

		public static float GenerateValue(float v, Params p)
		{
			// p must not be null; an unmodified statistic returns before any scaling or
			// truncation.
			if (p.DoNotModify)
			{
				return v;
			}

			var scale = p.ScaleRange;
			// A scale of 0 becomes 1, so the higher-is-better path multiplies by 0.01 instead of
			// zeroing the value.
			if (scale == 0) scale = 1;
			// The upper bound of Next is exclusive, so noise runs from NoiseRange to 99; a
			// NoiseRange of 100 yields exactly 100, and one above 100 throws
			// ArgumentOutOfRangeException.
			var noise = random.Next(p.NoiseRange, 100);

			float result;
			if (p.IsLowerValueBetter)
			{
				// Grows the value by the missing part of the scale, then applies noise: v 10,
				// scale 80, noise 95 gives (10 + 2) * 0.95, about 11.4.
				result = (v + v * ((100 - scale) / 100f)) * (noise / 100f);
			}
			else
			{
				// Shrinks the value by scale and noise: v 10, scale 80, noise 95 gives 10 * 0.8 *
				// 0.95, about 7.6.
				result = v * (scale / 100f) * (noise / 100f);
			}

			// The int cast truncates toward zero, so 7.6 becomes 7 and -7.6 becomes -7.
			if (p.CutToInteger) result = (int)result;

			return result;
		}

		public static Params GetParams(StatisticCategories category, int statisticTypeId, int accuracy)
		{
			// Every helper receives the same category and type id; only the scale also depends on
			// accuracy.
			return new Params
			{
				DoNotModify = DoNotModify(category, statisticTypeId),
				NoiseRange = GetNoiseRange(category, statisticTypeId),
				ScaleRange = GetScaleRange(category, statisticTypeId, accuracy),
				CutToInteger = CutToInteger(category, statisticTypeId),
				IsLowerValueBetter = StatisticHelpers.IsLowerValueBetter(category, statisticTypeId)
			};
		}

		/// <summary>
		/// Returns the noise floor: 100 means no noise, 90 keeps results within 90 to 99 percent,
		/// 70 within 70 to 99 percent.
		/// </summary>
		private static int GetNoiseRange(StatisticCategories category, int statisticTypeId)
		{
			int accuracy_0 = 70;
			int accuracy_100 = 90;
			int accuracy_any = 100;

			if (StatisticHelpers.IsNominal(category, statisticTypeId))
				return accuracy_any;
			// An unmodified value ignores noise, so the neutral 100 is returned.
			if (DoNotModify(category, statisticTypeId))
				return accuracy_any;

			switch (category)
			{
				case StatisticCategories.GoNoGoSummary:
				case StatisticCategories.GoNoGo:
				case StatisticCategories.MemoryTestSummary:
				case StatisticCategories.ExerciseSummary:
				case StatisticCategories.MemoryTest:
				case StatisticCategories.cm_ScaleBar:
					return accuracy_100;

				case StatisticCategories.GoNoGoTimings:
				case StatisticCategories.Hand:
				case StatisticCategories.DownloadedExercise:
					return accuracy_any;

				case StatisticCategories.SupportiveOnly:
					// The six listed SupportiveOnly ids get the widest band; all other
					// SupportiveOnly ids get 90.
					switch ((SupportiveOnlyTypes)statisticTypeId)
					{
						case SupportiveOnlyTypes.maximum_intensity:
						case SupportiveOnlyTypes.ML_Left:
						case SupportiveOnlyTypes.ML_Right:
						case SupportiveOnlyTypes.ProgramDifficultyLevel:
						case SupportiveOnlyTypes.EO_Maximum_ShoulderFlexion:
						case SupportiveOnlyTypes.EO_DistanceTraveled_ShoulderFlexion:
							return accuracy_0;
						default:
							return accuracy_100;
					}
			}

			// Every category not listed above gets the widest band, 70 to 99 percent.
			return accuracy_0;
		}
		/// Certain statistics do not require modification
		private static bool DoNotModify(StatisticCategories category, int statisticTypeId)
		{
			// True makes GenerateValue return its input as is; nominal statistics always do.
			if (StatisticHelpers.IsNominal(category, statisticTypeId))
				return true;

			switch (category)
			{
				case StatisticCategories.DownloadedExercise:

					// The type id is read as a GoNoGoTestTypes value; only the three listed types
					// are altered, and every other id is kept.
					var type = (GoNoGoTestTypes)statisticTypeId;

					switch (type)
					{
						case GoNoGoTestTypes.Accuracy:
						case GoNoGoTestTypes.InteractionAlgorithm:
						case GoNoGoTestTypes.ControlSchemeNumber:
						case GoNoGoTestTypes.FrequencyTrigger:
						case GoNoGoTestTypes.MaxDuration:
							return true;

						case GoNoGoTestTypes.InitialRespiratoryRatePerMinute:	// known
						case GoNoGoTestTypes.VoluntaryRespiratoryRatePerMinute:
						case GoNoGoTestTypes.GameHotSwitch_Used:
							return false;

						default:
							return true;
					}
				case StatisticCategories.SupportiveOnly:

					// SupportiveOnly is the reverse: only the five listed ids are kept and all
					// others are altered.
					var sType = (SupportiveOnlyTypes)statisticTypeId;

					switch (sType)
					{
						case SupportiveOnlyTypes.ProgramDifficultyLevel:
							return false;

						case SupportiveOnlyTypes.ProgramId:
						case SupportiveOnlyTypes.OO_IterationCoefficient:
						case SupportiveOnlyTypes.OO_CurrentMeasure:
						case SupportiveOnlyTypes.WeeklyPlanSessionId:
						case SupportiveOnlyTypes.WeeklyPlanProgramId:
							return true;

						default:
							return false;
					}
				// BreakTime values are never altered.
				case StatisticCategories.BreakTime:
					return true;
				case StatisticCategories.Strength:
					// Only the four listed shoulder strength measures are kept; other Strength
					// types are altered.
					var stType = (StrengthTypes)statisticTypeId;

					switch (stType)
					{
						case StrengthTypes.RF_Maximum_ShoulderFlexion:
						case StrengthTypes.DistanceTraveled_ShoulderFlexion:
						case StrengthTypes.RF_Maximum_ShoulderAbduction:
						case StrengthTypes.DistanceTraveled_ShoulderAbduction:
							return true;

						default:
							return false;
					}
				// Categories not listed above are altered.
				default:
					return false;
			}
		}

		/// <summary>
		/// Picks the scale percentage: the raw accuracy, a value moved toward 100, or 100 for no
		/// scaling.
		/// </summary>
		private static int GetScaleRange(StatisticCategories category, int statisticTypeId, int accuracy)	// 0% <= accuracy <=100%
		{
			int accuracy_0 = accuracy;
			// Moves three quarters of the way from accuracy to 100: accuracy 60 gives 60 + 0.75 *
			// 40 = 90, accuracy 0 gives 75, and 61 gives 90.25, truncated to 90.
			int accuracy_100 = (int)(accuracy + 0.75 * (100 - accuracy));	// 75% from the (100% - current accuracy)
			int accuracy_any = 100;

			if (StatisticHelpers.IsNominal(category, statisticTypeId))
				return accuracy_any;

			switch (category)
			{
				// accuracy_100
				case StatisticCategories.GoNoGoTimings:
					// GoNoGoTimings is the only category scaled toward 100.
					return accuracy_100;

				// accuracy_any
				case StatisticCategories.GoNoGoSummary:
				case StatisticCategories.GoNoGo:
				case StatisticCategories.MemoryTestSummary:
				case StatisticCategories.ExerciseSummary:
				case StatisticCategories.cm_ScaleBar:
					return accuracy_any;

				case StatisticCategories.SupportiveOnly:
					// The same six SupportiveOnly ids as in GetNoiseRange take the raw accuracy;
					// other ids are not scaled.
					switch (statisticTypeId)
					{
						// accuracy_0
						case (int)SupportiveOnlyTypes.maximum_intensity:
						case (int)SupportiveOnlyTypes.ML_Left:
						case (int)SupportiveOnlyTypes.ML_Right:
						case (int)SupportiveOnlyTypes.ProgramDifficultyLevel:
						case (int)SupportiveOnlyTypes.EO_Maximum_ShoulderFlexion:
						case (int)SupportiveOnlyTypes.EO_DistanceTraveled_ShoulderFlexion:
							return accuracy_0;
						// accuracy_any
						default:
							return accuracy_any;
					}
				default:
					// Unlisted categories scale by raw accuracy: at 60 a higher-is-better value
					// drops to 60 percent before noise, while a lower-is-better one grows by 40
					// percent.
					return accuracy_0;
			}
		}

		private static bool CutToInteger(StatisticCategories category, int statisticTypeId)
		{
			// Truncation is the default; nominal statistics are always cut to integers.
			if (StatisticHelpers.IsNominal(category, statisticTypeId)) return true;

			switch (category)
			{
				case StatisticCategories.GoNoGoSummary:
				case StatisticCategories.HRV:
				case StatisticCategories.MemoryTestSummary:
				case StatisticCategories.ScaleBar:
				case StatisticCategories.ExerciseSummary:
				case StatisticCategories.cm_ScaleBar:
					return false;

				// Within SupportiveOnly the default flips: only the four listed ids are truncated.
				case StatisticCategories.SupportiveOnly:
					switch (statisticTypeId)
					{
						case (int)SupportiveOnlyTypes.capacity:
						case (int)SupportiveOnlyTypes.ProgramPrep:
						case (int)SupportiveOnlyTypes.CM_Strength:
						case (int)SupportiveOnlyTypes.CM_Range:
							return true;
						default:
							return false;
					}
				default:
					return true;

			}
		}

	}
}
