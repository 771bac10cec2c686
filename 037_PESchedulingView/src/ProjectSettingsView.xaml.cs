/*
 * The schedule's project parameters: start date, calendar type and status date. The values are
 * read back from StartDate, CalendarType and StatusDate after the dialog closes with
 * DialogResult true; an empty status date stands for none.
 */
using System;
using System.Windows;
using PECommon.Services;
using PECore;
using PETheme.Controls;

namespace PESchedulingView
{
    public partial class ProjectSettingsView : DialogWindow
    {
        public ProjectSettingsView(DateTime startDate, ScheduleCalendarType calendarType, DateTime? statusDate)
        {
            InitializeComponent();

            StartDate = startDate;
            CalendarType = calendarType;
            StatusDate = statusDate;

            StartDatePicker.SelectedDate = startDate;
            // The combo items follow the order of ScheduleCalendarType.
            CalendarTypeCombo.SelectedIndex = (int)calendarType;
            StatusDateBox.Text = statusDate.HasValue ? statusDate.Value.ToString("dd.MM.yyyy") : string.Empty;
        }

        public DateTime StartDate { get; private set; }
        public ScheduleCalendarType CalendarType { get; private set; }
        public DateTime? StatusDate { get; private set; }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime? statusDate = null;
            if (!string.IsNullOrWhiteSpace(StatusDateBox.Text))
            {
                DateTime parsed;
                if (!SchedulingView.TryParseUserDate(StatusDateBox.Text, out parsed))
                {
                    DialogService.Alert("Статус датата не е разпозната (пример: 15.03.2025).", "Параметри на графика", 400);
                    return;
                }
                statusDate = parsed;
            }

            StartDate = (StartDatePicker.SelectedDate ?? StartDate).Date;
            CalendarType = (ScheduleCalendarType)Math.Max(CalendarTypeCombo.SelectedIndex, 0);
            StatusDate = statusDate;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
