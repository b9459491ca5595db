/*
 * Holds an on-screen area setting: a centre offset on each axis and an object size, plus crosshair
 * and circle positions derived from them for display. Setting CenterX, CenterY or ObjectSize
 * raises a change notice for the stored value and for each derived property that depends on it.
 * Initialize and Serialize convert between these small units and the stored XML, which holds every
 * value multiplied by 9, with the Y axis sign-flipped. GetPresetOptions offers five areas of size
 * 10: one centred and four offset by 3 on both axes.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
  public class ParamArea : BaseParam
  {
    private int _centerX;
    private int _centerY;
    private int _objectSize;

    public override string NameId
    {
      get
      {
        return Type.ToString();
      }
    }

    /// <summary>
    /// A new area starts at (-5, -5) with size 20, the largest allowed size. The defaults go
    /// through the setters, so change notices fire even during construction.
    /// </summary>
    public ParamArea()
    {
      CenterX = -5;
      CenterY = -5;
      ObjectSize = 20;
    }

    public override bool IsParamEqual(IParam param)
    {
      // Expects another ParamArea; any other type gives null from the as-cast, and the member
      // access then throws.
      ParamArea paramArea = param as ParamArea;
      if (paramArea.CenterX == CenterX && paramArea.CenterY == CenterY && paramArea.ObjectSize == ObjectSize)
        return true;
      return false;
    }

    public override void AssignParamValues(IParam param)
    {
      ParamArea paramArea = param as ParamArea;
      CenterX = paramArea.CenterX;
      CenterY = paramArea.CenterY;
      ObjectSize = paramArea.ObjectSize;
    }

    public override IParam Clone()
    {
      // The clone refers to the same Parent as this instance.
      return new ParamArea()
      {
        Parent = Parent,
        CenterX = CenterX,
        CenterY = CenterY,
        ObjectSize = ObjectSize
      };
    }

    public override ParamTypes Type
    {
      get
      {
        return ParamTypes.Area;
      }
    }

    public int CenterX
    {
      get
      {
        return _centerX;
      }
      set
      {
        _centerX = value;
        RaisePropertyChanged("CenterX");
        RaisePropertyChanged("CrossHairX");
        RaisePropertyChanged("CircleLeft");
      }
    }

    public int CenterY
    {
      get
      {
        return _centerY;
      }
      set
      {
        _centerY = value;
        RaisePropertyChanged("CenterY");
        RaisePropertyChanged("CrossHairY");
        RaisePropertyChanged("CircleTop");
      }
    }

    public int ObjectSize
    {
      get
      {
        return _objectSize;
      }
      set
      {
        _objectSize = value;
        RaisePropertyChanged("ObjectSize");
        RaisePropertyChanged("CircleTop");
        RaisePropertyChanged("CircleLeft");
      }
    }

    /// <summary>
    /// The Min/Max pairs below only report fixed bounds. No setter here clamps to them, so
    /// out-of-range values are stored as given.
    /// </summary>
    public int CenterXMin
    {
      get
      {
        return -10;
      }
    }

    public int CenterXMax
    {
      get
      {
        return 10;
      }
    }

    public int CenterYMin
    {
      get
      {
        return -10;
      }
    }

    public int CenterYMax
    {
      get
      {
        return 10;
      }
    }

    public int ObjectSizeMin
    {
      get
      {
        return 4;
      }
    }

    public int ObjectSizeMax
    {
      get
      {
        return 20;
      }
    }

    public int CircleTop
    {
      get
      {
        // Integer division drops halves. With CenterY 0 and size 10, CrossHairY is 9 and CircleTop
        // is 9 + 1 - 5 = 5. With the defaults (-5, size 20), it is 4 + 1 - 10 = -5.
        return CrossHairY + 1 - _objectSize / 2;
      }
    }

    public int CircleLeft
    {
      get
      {
        return CrossHairX + 1 - _objectSize / 2;
      }
    }

    public int CrossHairX
    {
      get
      {
        // Shifts the centre by 9, so the bounded range -10..10 maps to -1..19.
        return _centerX + 9;
      }
    }

    public int CrossHairY
    {
      get
      {
        return _centerY + 9;
      }
    }

    public override ParamTileSize TileSize
    {
      get
      {
        return ParamTileSize.Width2Height2;
      }
    }

    public override void Initialize(XElement xElement)
    {
      // Stored values are divided by 9, truncating toward zero: 27 reads as 3, but 20 reads as 2
      // and later serializes back as 18. For Y the sign is flipped first, so a stored -27 becomes
      // 3. A missing child element makes Element return null, and the Value access throws.
      CenterX = int.Parse(xElement.Element("CenterX").Value) / 9;
      CenterY = -int.Parse(xElement.Element("CenterY").Value) / 9;
      ObjectSize = int.Parse(xElement.Element("ObjectSize").Value) / 9;
    }

    public override XElement Serialize()
    {
      // Mirrors Initialize by multiplying by 9 and negating Y, so CenterY 3 is written as -27.
      return new XElement(SerializationParamName, new object[3]
      {
        new XElement("CenterX", CenterX * 9),
        new XElement("CenterY", -CenterY * 9),
        new XElement("ObjectSize", ObjectSize * 9)
      });
    }

    public override List<IParam> GetPresetOptions()
    {
      return new List<IParam>()
      {
        new ParamArea()
        {
          CenterX = 0,
          CenterY = 0,
          ObjectSize = 10
        },
        new ParamArea()
        {
          CenterX = 3,
          CenterY = 3,
          ObjectSize = 10
        },
        new ParamArea()
        {
          CenterX = -3,
          CenterY = -3,
          ObjectSize = 10
        },
        new ParamArea()
        {
          CenterX = 3,
          CenterY = -3,
          ObjectSize = 10
        },
        new ParamArea()
        {
          CenterX = -3,
          CenterY = 3,
          ObjectSize = 10
        }
      };
    }
  }
}
