using System;
using System.Collections.Generic;
using Belreto.Lantavo.SEHAManager.MVC;
using Belreto.Lantavo.SEHAManager.MVC.View;

namespace Belreto.Lantavo.SEHAManager.Assistant
{
    /// <summary>
    /// The program's surface for the MVC layer: the views of one run, progress and errors written to
    /// the console, and a read or write that fails answered with the action chosen by the user
    /// (command "onerror").
    /// </summary>
    public class ConsoleUserInterface : IMVCGraphicUserInterface
    {
        public ConsoleUserInterface(IList<IView> views, MVCErrorAction actionOnError)
        {
            // Copies the list, so later changes to the caller's list leave Views unchanged.
            Views = new List<IView>(views);
            ActionOnError = actionOnError;
            MessageHandler = message => Console.WriteLine("  " + message);
            MVCErrorsHandler = showErrorsCollected;
            CommunicationErrors = new List<MVCError>();
        }

        public List<IView> Views { get; set; }

        /// <summary>
        /// Sum of entries over all views. For example, two views holding 3 and 5 entries give 8.
        /// </summary>
        public int ViewsElementsCount
        {
            get
            {
                int count = 0;
                foreach (IView view in Views)
                {
                    count += view.ViewData.Count;
                }
                return count;
            }
        }

        public MVCErrorAction ActionOnError { get; set; }

        public MessageDelegate MessageHandler { get; set; }

        public MVCErrorsDelegate MVCErrorsHandler { get; set; }

        /// <summary>
        /// The failed reads and writes answered with Ignore or Break: they were not done.
        /// </summary>
        public List<MVCError> CommunicationErrors { get; private set; }

        public void progressBar(string message)
        {
            Console.WriteLine("  " + message);
        }

        /// <summary>
        /// No question is asked: every failure gets the ActionOnError fixed when this object was
        /// built.
        /// </summary>
        public void retryIgnoreCancel(string message, MVCError error)
        {
            Console.WriteLine("  {0} -> {1}", message, ActionOnError);
            error.ActionOnError = ActionOnError;
            // A Retry means the operation is tried again, so it is not recorded. Every other
            // answer is recorded.
            if (ActionOnError != MVCErrorAction.Retry)
            {
                CommunicationErrors.Add(error);
            }
        }

        /// <summary>
        /// Errors are only printed here, and nothing is returned to the MVC layer.
        /// </summary>
        public void showErrorsCollected(IList<MVCError> errors)
        {
            foreach (MVCError error in errors)
            {
                Console.WriteLine("  error on {0}: {1} ({2})", error.ID, error.ErrorMessage, error.ErrorType);
            }
        }
    }
}
