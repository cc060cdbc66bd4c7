/*
 * Declares a serializable task with an integer priority field, which stays 0 until assigned, and
 * an up-down group definition with no members of its own.
 */
namespace SOLRELIO.Common
{
    using System;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Task
    /// </summary>
    [Serializable]
    public class TaskDefinition : ElementDefinition
    {
        public TaskDefinition()
        {
        }

        [ConfigXMLField("priority")]
        public int Priority
        {
            get;
            set;
        }
    }

    /// <summary>
    /// UpDownGroup
    /// </summary>
    [Serializable]
    public class UpDownGroupDefinition : ElementDefinition
    {
        public UpDownGroupDefinition()
        {
        }
    }
}
