/*
 * Contract for the window that hosts a schedule tab. It exposes the schedule and estimate models
 * and takes separate change notifications for data and for the view. It raises events when the
 * schedule model is replaced or when the work source changes.
 */
using System;
namespace PESchedulingView
{
    /// <summary>
    /// Интерфейс вкладки графика, которым должно реализовывать окружающее окно.
    /// </summary>
    public interface IScheduleHost
    {
        /// <summary>
        /// Модель графика.
        /// </summary>
        PEModel.SchedulingModel Scheduling {
            get;
        }

        /// <summary>
        /// Модель сметы.
        /// </summary>
        PEModel.EstimatingModel Estimate {
            get;
        }

        /// <summary>
        /// Уведомить хост об изменении данных графика.
        /// </summary>
        void NotifyChanged();

        /// <summary>
        /// Уведомить хост об изменении представления.
        /// </summary>
        void NotifyViewChanged();

        /// <summary>
        /// Срабатывает, когда заменена модель графика.
        /// </summary>
        event EventHandler SchedulingReplaced;

        /// <summary>
        /// Срабатывает, когда меняется источник работ.
        /// </summary>
        event EventHandler SourceChanged;
    }
}
