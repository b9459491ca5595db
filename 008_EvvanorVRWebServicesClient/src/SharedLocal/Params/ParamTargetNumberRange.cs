/*
 * Holds a minimum and maximum target count, written to XML as Min and Max child elements and read
 * back from them. The two bounds are set independently, and nothing keeps Min at or below Max.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
  public class ParamTargetNumberRange : BaseParam
  {
    private int _min;
    private int _max;

    public override bool IsParamEqual(IParam param)
    {
      ParamTargetNumberRange targetNumberRange = param as ParamTargetNumberRange;
      // Both bounds must match. The cast expects a ParamTargetNumberRange and yields null for any
      // other type.
      if (targetNumberRange.Min == Min && targetNumberRange.Max == Max)
        return true;
      return false;
    }

    public override void AssignParamValues(IParam param)
    {
      ParamTargetNumberRange targetNumberRange = param as ParamTargetNumberRange;
      Min = targetNumberRange.Min;
      Max = targetNumberRange.Max;
    }

    public override IParam Clone()
    {
      // Setting Max before Min does no harm, because neither setter looks at the other bound.
      return new ParamTargetNumberRange()
      {
        Parent = Parent,
        Max = Max,
        Min = Min
      };
    }

    public override ParamTypes Type
    {
      get
      {
        return ParamTypes.TargetNumberRange;
      }
    }

    public override ParamTileSize TileSize
    {
      get
      {
        return ParamTileSize.Width2Height2;
      }
    }

    public int Min
    {
      get
      {
        return _min;
      }
      set
      {
        _min = value;
        RaisePropertyChanged("Min");
      }
    }

    public int Max
    {
      get
      {
        return _max;
      }
      set
      {
        _max = value;
        RaisePropertyChanged("Max");
      }
    }

    public override void Initialize(XElement xElement)
    {
      // Both child elements are required: a missing one makes Element return null, and the Value
      // access throws. Convert.ToInt32 throws FormatException on non-numeric text. Min is set
      // before Max, so listeners can briefly see the new Min with the old Max.
      Min = Convert.ToInt32(xElement.Element("Min").Value);
      Max = Convert.ToInt32(xElement.Element("Max").Value);
    }

    public override XElement Serialize()
    {
      return new XElement(SerializationParamName, new object[2]
      {
        new XElement("Min", Min),
        new XElement("Max", Max)
      });
    }

    public override List<IParam> GetPresetOptions()
    {
      return new List<IParam>()
      {
        new ParamTargetNumberRange()
        {
          // The ranges touch at their ends; for example, 10 is both the top of 5–10 and the bottom
          // of 10–20.
          Min = 5,
          Max = 10
        },
        new ParamTargetNumberRange()
        {
          Min = 10,
          Max = 20
        },
        new ParamTargetNumberRange()
        {
          Min = 20,
          Max = 99
        }
      };
    }
  }
}
