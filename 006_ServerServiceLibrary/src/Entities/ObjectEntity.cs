/*
 * Table entity that adds no properties to the inherited keys and timestamp.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class ObjectEntity : TableEntity
    {
        public ObjectEntity()
        { }
    }
}
