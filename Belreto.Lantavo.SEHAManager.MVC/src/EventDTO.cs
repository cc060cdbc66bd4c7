namespace Belreto.Lantavo.SEHAManager.MVC
{
    using Domain.Actuator;
    using System;

    /// <summary>
    /// Sortable event row; the date and time strings must be in the actuator format that
    /// ActuatorFunction.getDateFromActuatorFormat parses.
    /// </summary>
    public class EventDTO : IComparable<EventDTO>
    {
        private string m_Date;
        private string m_Time;
        private string m_Direction;
        private string m_Source;

        public EventDTO(string date, string time, string direction, string source)
        {
            m_Date = date;
            m_Time = time;
            m_Direction = direction;
            m_Source = source;
        }

        public string Date
        {
            get => m_Date;
            set => m_Date = value;
        }

        public string Time
        {
            get => m_Time;
            set => m_Time = value;
        }

        public string Direction
        {
            get => m_Direction;
            set => m_Direction = value;
        }

        public string Source
        {
            get => m_Source;
            set => m_Source = value;
        }

        public int CompareTo(EventDTO other)
        {
            // Negating the comparison sorts events newest first: an event with a later actuator
            // date and time compares as smaller.
            return -1 * (ActuatorFunction.getDateFromActuatorFormat(Date, Time)).CompareTo(ActuatorFunction.getDateFromActuatorFormat(other.Date, other.Time));
        }
    }
}
