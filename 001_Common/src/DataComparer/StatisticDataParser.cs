/*
 * Reads an XML statistics file into named double series. The root's TimeStarted attribute gives a
 * tick baseline. Each statistic element's i children hold t ticks and v values, and the ticks
 * become milliseconds since the baseline. CategoryId and Type are copied as strings, and the
 * category is also parsed as a StatisticCategories value to build the sequence label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.Shared;

namespace Evvanor.Common.DataComparer
{
    public class StatisticDataParser
    {
        /// <summary>
        /// Reads data statistic data from given path
        /// </summary>
        /// <param name="path">Path to given statistics</param>
        /// <returns>Parsed statistic</returns>
        public static List<StatisticSequence> Parse(string path)
        {
            // A missing file raises FileLoadException before anything is read.
            if(!File.Exists(path))
                throw new FileLoadException("File doesn't exist");
            
            var doc = XElement.Parse(File.ReadAllText(path));
            var timeStartedLong = Convert.ToInt64(doc.Attribute("TimeStarted").Value);
            var timeStarted = TimeSpan.FromTicks(timeStartedLong);
            
            var listStatistics = new List<StatisticSequence>();
            
            foreach (var ele in doc.Elements("statistic"))
            {
                var elementsAndFloats = ele.Elements("i").ToList();
                // Ticks are 100 ns units, so a t of TimeStarted + 25,000 becomes 2.5 ms.
                var timeStamps = elementsAndFloats.Select(s => (TimeSpan.FromTicks(Convert.ToInt64(s.Attribute("t").Value)) - timeStarted).TotalMilliseconds).ToList();
                var values = elementsAndFloats.Select(s => Convert.ToDouble(s.Attribute("v").Value, System.Globalization.CultureInfo.InvariantCulture)).ToList();
                
                // Enum.Parse throws if CategoryId is neither a StatisticCategories name nor a
                // number, which stops the whole parse.
                var sequence = new StatisticSequence()
                {
                    CategoryId = ele.Attribute("CategoryId").Value,
                    Type = ele.Attribute("Type").Value,
                    //computing time stamp's 
                    Sequence = new SequenceDouble(timeStamps, values, $"Category: {(StatisticCategories)Enum.Parse(typeof(StatisticCategories), ele.Attribute("CategoryId").Value)}, Type: {ele.Attribute("Type").Value}")
                };
                listStatistics.Add(sequence);
            }

            return listStatistics;
        }
    }
}
