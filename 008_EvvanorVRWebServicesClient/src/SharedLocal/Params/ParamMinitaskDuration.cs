/*
 * Holds a minitask duration in whole seconds, stored as the XML element's plain text, with a
 * minutes view derived from it for display. Every write, including Initialize and the presets,
 * goes through the setter, which replaces negative input with 15.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
  public class ParamMinitaskDuration : BaseParam
  {
    private int _durationInSeconds;

    public override bool IsParamEqual(IParam param)
    {
      // Expects a ParamMinitaskDuration; another type gives null from the cast, and the access
      // throws.
      if ((param as ParamMinitaskDuration).DurationInSeconds == DurationInSeconds)
        return true;
      return false;
    }

    public override void AssignParamValues(IParam param)
    {
      ParamMinitaskDuration paramMinitaskDuration = param as ParamMinitaskDuration;
      DurationInSeconds = paramMinitaskDuration.DurationInSeconds;
    }

    public override IParam Clone()
    {
      return new ParamMinitaskDuration()
      {
        Parent = Parent,
        DurationInSeconds = DurationInSeconds
      };
    }

    public override ParamTypes Type
    {
      get
      {
        return ParamTypes.MinitaskDuration;
      }
    }

    public override ParamTileSize TileSize
    {
      get
      {
        return ParamTileSize.Width2Height2;
      }
    }

    public int DurationInSeconds
    {
      get
      {
        return _durationInSeconds;
      }
      set
      {
        int durationInSeconds = value;
        // Negative values become 15 seconds, the first preset; zero is kept as is. For example, a
        // stored "-5" loads as 15.
        if (durationInSeconds < 0)
          durationInSeconds = 15;
        _durationInSeconds = durationInSeconds;
        RaisePropertyChanged("DurationInSeconds");
      }
    }

    public double DurationInMinutes
    {
      get
      {
        // Divides by 60.0 to keep fractions: 45 seconds gives 0.75, and 20 gives about 0.333.
        return DurationInSeconds / 60.0;
      }
    }

    public override void Initialize(XElement xElement)
    {
      // Convert.ToInt32 throws FormatException on non-numeric text.
      DurationInSeconds = Convert.ToInt32(xElement.Value);
    }

    public override XElement Serialize()
    {
      return new XElement(SerializationParamName, DurationInSeconds);
    }

    public override List<IParam> GetPresetOptions()
    {
      return new List<IParam>()
      {
        new ParamMinitaskDuration()
        {
          // The presets run from 15 seconds to one minute and carry no Parent.
          DurationInSeconds = 15
        },
        new ParamMinitaskDuration()
        {
          DurationInSeconds = 20
        },
        new ParamMinitaskDuration()
        {
          DurationInSeconds = 30
        },
        new ParamMinitaskDuration()
        {
          DurationInSeconds = 45
        },
        new ParamMinitaskDuration()
        {
          DurationInSeconds = 60
        }
      };
    }
  }
}
