/*
 * Holds a date range in whole UTC days. Setting DateFrom snaps it to 00:00:00 and setting DateTo
 * snaps it to 23:59:59, keeping the date parts without converting time zones. The default range is
 * the previous calendar month. CanceledEdit reports whether the selector view was left through
 * Back.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class TimeSpanSelectorModel : ObservableObject
    {
        private DateTime _dateFrom;
        private DateTime _dateTo;

        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set { _dateFrom = new DateTime(value.Year, value.Month, value.Day, 0, 0, 0, DateTimeKind.Utc); RaisePropertyChanged("DateFrom"); }
        }
        public DateTime DateTo
        {
            get { return _dateTo; }
            set { _dateTo = new DateTime(value.Year, value.Month, value.Day, 23, 59, 59, DateTimeKind.Utc); RaisePropertyChanged("DateTo"); }
        }

        public bool CanceledEdit { get; set; }

        public TimeSpanSelectorModel()
        {
            DateTime dateNow = DateTime.UtcNow;
            // AddMonths clamps the day, so from a 31 March this gives the last day of February.
            // The next line then moves to that month's last day anyway, and DateFrom takes day 1
            // of that month.
            DateTo = new DateTime(dateNow.Year, dateNow.Month, dateNow.Day).AddMonths(-1);    // not with .time component
            DateTo = new DateTime(DateTo.Year, DateTo.Month, DateTime.DaysInMonth(DateTo.Year, DateTo.Month));
            DateFrom = new DateTime(DateTo.Year, DateTo.Month, 1);
        }
    }
}
