/*
 * Observable holder for the text saved during data migration; the constructor seeds it, and the
 * property reads or replaces it.
 */
using GalaSoft.MvvmLight;

namespace Evvanor.VR.ViewModel.AppAdmin
{
    public class DataMigrationModel : ObservableObject
    {
        private string _dataToSave;

        public DataMigrationModel(string data)
        {
            _dataToSave = data;
        }

        public string DataToSave
        {
            get => _dataToSave;
            set
            {
                _dataToSave = value;
            }
        }
    }
}
