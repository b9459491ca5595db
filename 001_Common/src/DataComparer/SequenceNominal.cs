using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.DataComparer
{
    public class SequenceNominal : Sequence<int>
    {
        /// <summary>
        /// Creates a new instance of this class
        /// </summary>
        /// <param name="timeStamps">List of time stamps</param>
        /// <param name="values">List of int's</param>
        public SequenceNominal(List<double> timeStamps, List<int> values, string descriptiveHash) : base(timeStamps, values, descriptiveHash)
        {
        }

        
        /// <summary>
        /// Returns new instance of this seqence
        /// </summary>
        public override Sequence<int> Copy()
        {
            var values = Points.Select(p => p.Value).ToList();
            var timeStamp = Points.Select(p => p.TimeStamp).ToList();
            return new SequenceNominal(timeStamp, values, DescriptiveHash);
        }

        /// <summary>
        /// Compares ordered lists of samples 
        /// </summary>
        public override bool AreValuesSimilar(Sequence<int> sequence)
        {
            var truncatedChecked = Comparer.CutTail(Points, sequence.Points); 
            
            if (truncatedChecked.Count < sequence.Points.Count)
            {
                Report.AddLine($"Sequence nominal truncated by last {sequence.Points.Count - truncatedChecked.Count} points");
            }

            var equalReferenceToChecked = CompareOneToOne(Points, truncatedChecked);
            Report.AddLine($"Equal reference to checked: {equalReferenceToChecked}", equalReferenceToChecked);
            
            var equalCheckedToReference = CompareOneToOne(truncatedChecked, Points);
            Report.AddLine($"Equal checked to reference: {equalCheckedToReference}", equalCheckedToReference); 
            return equalReferenceToChecked && equalCheckedToReference;
        }
        
        
        /// <summary>
        /// Interpolates int values
        /// </summary>
        public static int Interpolate(int int1, int int2, double timeFactor)
        {
            return timeFactor <= 0.5f ? int1 : int2;
        }
        
        /// <summary>
        /// One to one comparision of points
        /// Checs if reference has it's point in rec
        /// </summary>
        public bool CompareOneToOne(List<SequencePoint<int>> reference, List<SequencePoint<int>> @checked)
        {
            return reference.Select((refSample, i) =>
            {
                var window = Comparer.GetWindow(@checked, refSample.TimeStamp);
                var comparasion = window.Any(w => SimilarOneToOne(refSample, w)); 
                if(!comparasion)
                    AddWindowReport($"by one by one", comparasion, i, refSample, window, SimilarOneToOne);
                return comparasion;
            }).All(equal => equal);
        }

        /// <summary>
        /// Compares two samples
        /// </summary>
        /// <param name="reference">Reference sample</param>
        /// <param name="checked">Checked sample</param>
        /// <returns>True if both are the same</returns>
        public static bool SimilarOneToOne(SequencePoint<int> reference, SequencePoint<int> @checked)
        {
            return reference.Value == @checked.Value;
        }
    }
}
