namespace Belreto.Lantavo.SEHAManager.MVC.Controller
{
    using Belreto.Lantavo.SEHAManager.Domain.Actuator;
    using Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType;
    using Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol;
    using Belreto.Lantavo.SEHAManager.MVC.View;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class GraphCurveController : ControllerBase
    {
        /// <summary>
        /// For each GRAPH key, ViewData holds comma-separated curve indexes on entry, and the curve
        /// container data on exit.
        /// </summary>
        public override void Refresh(IView view, out bool stopAllProcess)
        {             
            IList<MVCError> listActuatorDataError = new List<MVCError>();
            stopAllProcess = false;

            foreach (var anObjectID in view.Keys)
            {
                IList<int> curveIndexes;
                IComplexObject actuatorObject = Actuator.CurrentActuator.FindObject(anObjectID);

                if (actuatorObject == null)
                    listActuatorDataError.Add(new MVCError(anObjectID, MVCErrorType.DataException, "Object not implemented", null));

                else if (!(actuatorObject is GRAPH))
                    listActuatorDataError.Add(new MVCError(anObjectID, MVCErrorType.DataException, "GraphCurveController only work with GRAPH Object", null));

                else
                {
                    GRAPH gObject = actuatorObject as GRAPH;

                    if (view.ViewData[anObjectID] == null || string.IsNullOrEmpty(view.ViewData[anObjectID].ToString()))
                    {
                        listActuatorDataError.Add(new MVCError(anObjectID, MVCErrorType.DataException, string.Format("Specify a curve index for object {0}", gObject.ID), null));
                    }

                    else
                    {
                        curveIndexes = new List<int>();

                        try
                        {
                            // Empty entries are dropped, so "1,,2" parses as 1 and 2; any
                            // non-integer item fails the whole key.
                            view.ViewData[anObjectID].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(ce => curveIndexes.Add(Convert.ToInt32(ce)));
                        }
                        catch
                        {
                            listActuatorDataError.Add(new MVCError(anObjectID, MVCErrorType.DataException, string.Format("Can't parse curve indexes for object {0}", gObject.ID), null));
                            continue;
                        }

                        // Maintain curve order during calculation

                        foreach (var anIndex in curveIndexes)
                        {
                            try
                            {
                                bool retryRead = false;

                                // Repeats the read while the user picks Retry; Ignore ends the
                                // loop, but the container is still built.
                                do
                                {
                                    try
                                    {
                                        Actuator.CurrentActuator.ReadAdditionalObjectData(gObject, anIndex);

                                        if (retryRead)
                                            retryRead = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        bool stop = false;
                                        retryRead = this.RetryProcessReadWrite(anObjectID, ex.Message, out stop);
                                        if (stop)
                                        {
                                            stopAllProcess = true;
                                            // Break leaves at once; errors gathered so far are not
                                            // raised.
                                            return; // All process is stoppend
                                        }
                                    }
                                } while (retryRead); // Because it may throw exception, it will be try until the end of trying
                                // Each index overwrites the same key, so only the container for
                                // the last index remains.
                                view.ViewData[anObjectID] = gObject.CreateCurvesContainerData(anIndex);
                            }
                            catch (Exception e)
                            {
                                listActuatorDataError.Add(new MVCError(anObjectID, MVCErrorType.DataException, e.Message, null));
                            }
                        }
                    }
                }
            }
            if (listActuatorDataError.Count > 0)
            {
                // Errors are only raised when the view asks for notification; otherwise they are
                // dropped.
                if (view.NotificateErrorOnView)
                    this.RaiseActuatorDataErrorsEvent(listActuatorDataError);
                listActuatorDataError = null;
            }
        }

        public override void Update(IView view, out bool stopAllProcess)
        {
            stopAllProcess = false;
            throw new NotSupportedException("GraphCurveController does not support Update");
        }

        public override void Undo(IView view)
        {
            throw new NotSupportedException("GraphCurveController does not support Undo");
        }

    }
}
