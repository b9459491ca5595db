/*
 * Tracks idle periods inside a task's results, read from XML attributes that hold DateTime tick
 * counts. CreateOrUpdateIdle matches an idle by its start time: it updates the finish time of an
 * existing idle or adds a new one.
 */
using System;
using System.Linq;
using System.Xml.Linq;

public class TherapeuticTaskIdle
{
    public static void CreateOrUpdateIdle(Evvanor.VR.WebServicesClient._TrainingRoom.TherapeuticTaskResults parent, XElement xIdle)
    {
        DateTime idleTimeStarted = new DateTime(long.Parse(xIdle.Attribute("TimeStarted").Value));
        // A missing TimeFinished means the idle is still running, so IsFinished stays false.
        DateTime? idleTimeFinished = xIdle.Attribute("TimeFinished") == null ? (DateTime?)null : new DateTime(long.Parse(xIdle.Attribute("TimeFinished").Value));
        // SingleOrDefault throws if two idles share a start time. Updating instead of adding for a
        // known start keeps them unique.
        TherapeuticTaskIdle existingIdle = parent.Idles.SingleOrDefault(idle => idle.TimeStarted == idleTimeStarted);
        if (existingIdle == null)
            parent.Idles.Add(new TherapeuticTaskIdle(idleTimeStarted, idleTimeFinished));
        else
            existingIdle.TimeFinished = idleTimeFinished;
    }

    private TherapeuticTaskIdle(DateTime timeStarted, DateTime? timeFinished)
    {
        this.TimeStarted = timeStarted;
        this.TimeFinished = timeFinished;
    }

    public DateTime TimeStarted { get; private set; }
    public DateTime? TimeFinished { get; private set; }
    public bool IsFinished { get { return this.TimeFinished != null; } }
}
