using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.MVC.Language;
using Belreto.Lantavo.SEHAManager.MVC.View;
using System;
using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.MVC.Controller
{
  /// <summary>
  /// Controller for views named "standard": each view key is a parameter number of the current
  /// actuator, parsed with int.Parse.
  /// </summary>
  public class StandardController : ControllerBase
  {
    /// <summary>
    /// Captured once per controller; if there is no current actuator, every action throws before
    /// any per-key handling.
    /// </summary>
    private Belreto.Lantavo.SEHAManager.Domain.Actuator.Actuator actuator;

    /// <summary>
    /// Binds to the actuator current at construction; a new controller is built per call, so each
    /// action sees the actuator current at that moment.
    /// </summary>
    public StandardController() => this.actuator = Belreto.Lantavo.SEHAManager.Domain.Actuator.Actuator.CurrentActuator;

    /// <summary>
    /// Reads every keyed parameter from the device and copies its value into the view; a key with
    /// no object is reported and not read.
    /// </summary>
    public override void Refresh(IView view, out bool stopAllProcess)
    {
      IList<MVCError> listMvcError = new List<MVCError>();
      stopAllProcess = false;
      foreach (string key in view.Keys)
      {
        // FindObject runs outside the per-key try, so an exception from it leaves Refresh and the
        // errors gathered so far are never raised.
        if (this.actuator.FindObject(key) == null)
        {
          // FindObject takes the key as a string, while the later calls need it as an int.
          listMvcError.Add(new MVCError(key, MVCErrorType.DataException, "Object not implemented", null));
        }
        else
        {
          // A failed int.Parse, GetObject or value copy lands in the outer catch and becomes a
          // per-key error, so the loop goes on with the next key.
          try
          {
            bool retryRead = false;
            // Repeats the read while the retry handler returns true; a successful read clears the
            // flag and ends the loop.
            do
            {
              try
              {
                // A non-numeric key fails here as well and goes to the retry handler like a device
                // error, so retrying it can never succeed.
                this.actuator.ReadObject(int.Parse(key));
                if (retryRead)
                  retryRead = false;
              }
              catch (Exception ex)
              {
                // The handler must assign stop; a true value overrides whatever retry it returned.
                bool stop = false;
                // The handler decides between retrying, moving on (false) and stopping everything.
                retryRead = this.RetryProcessReadWrite(key, ex.Message, out stop);
                if (stop)
                {
                  // Stopping returns at once, so errors collected for earlier keys are never
                  // raised.
                  stopAllProcess = true;
                  return;
                }
              }
            }
            while (retryRead);
            // The value is taken only after the read loop, so a key whose reads were given up on
            // shows the value already held by the actuator object.
            StandardActuatorObject actuatorObject = this.actuator.GetObject(int.Parse(key));
            // The value is copied as the object's own value, with no conversion for the view.
            view.ViewData[key] = actuatorObject.Value;
          }
          catch (Exception ex)
          {
            listMvcError.Add(new MVCError(key, MVCErrorType.DataException, ex.Message, null));
          }
        }
      }
      // Errors are collected for the whole view and raised once, and only when the view asks for
      // notification.
      if (listMvcError.Count > 0)
      {
        // When the view does not ask for notification, the collected errors are dropped without
        // any report.
        if (view.NotificateErrorOnView)
          this.RaiseActuatorDataErrorsEvent(listMvcError);
        listMvcError = null;
      }
    }

    /// <summary>
    /// Validates every view value first; if any fails, nothing is written and only user-data errors
    /// are raised.
    /// </summary>
    public override void Update(IView view, out bool stopAllProcess)
    {
      stopAllProcess = false;
      IList<MVCError> listValidateDataError = new List<MVCError>();
      IList<MVCError> listMvcError = new List<MVCError>();
      // Validation covers every key before anything is written, so one bad value blocks writing
      // all of them.
      this.validateData(view, listValidateDataError);
      if (listValidateDataError.Count > 0)
      {
        // User-data errors are raised whether or not the view asks for notification, unlike the
        // device errors below.
        this.RaiseUserDataErrorsEvent(listValidateDataError);
      }
      else
      {
        foreach (string key in view.Keys)
        {
          try
          {
            // The object's value is set before the write, so it already holds the new value even
            // when the write is given up on.
            this.actuator.GetObject(int.Parse(key)).Value = view.ViewData[key];
            bool retryWrite = false;
            // Same retry loop as Refresh, around WriteObject.
            do
            {
              try
              {
                this.actuator.WriteObject(int.Parse(key));
                if (retryWrite)
                  retryWrite = false;
              }
              catch (Exception ex)
              {
                bool stop = false;
                retryWrite = this.RetryProcessReadWrite(key, ex.Message, out stop);
                if (stop)
                {
                  // Stopping returns before raising errors from keys already written.
                  stopAllProcess = true;
                  return;
                }
              }
            }
            while (retryWrite);
          }
          catch (Exception ex)
          {
            // A key that fails here is skipped, but the keys after it are still written.
            listMvcError.Add(new MVCError(key, MVCErrorType.DataException, ex.Message, null));
          }
        }
        if (listMvcError.Count > 0)
        {
          if (view.NotificateErrorOnView)
            this.RaiseActuatorDataErrorsEvent(listMvcError);
          listMvcError = null;
        }
      }
    }

    /// <summary>
    /// Puts back into the view the values held by the actuator objects, without reading the device.
    /// </summary>
    public override void Undo(IView view)
    {
      IList<MVCError> listMvcError = new List<MVCError>();
      foreach (string key in view.Keys)
      {
        try
        {
          // Only local values are used, so Undo shows whatever the last read or Update left in
          // each object.
          StandardActuatorObject actuatorObject = this.actuator.GetObject(int.Parse(key));
          view.ViewData[key] = actuatorObject.Value;
        }
        catch (Exception ex)
        {
          listMvcError.Add(new MVCError(key, MVCErrorType.DataException, ex.Message, null));
        }
      }
      if (listMvcError.Count <= 0)
        return;
      if (view.NotificateErrorOnView)
        this.RaiseActuatorDataErrorsEvent(listMvcError);
      listMvcError = null;
    }

    /// <summary>
    /// Adds one error per failing key; an unparsable key or an unknown object becomes a
    /// DataException error.
    /// </summary>
    private void validateData(IView view, IList<MVCError> listValidateDataError)
    {
      foreach (string key in view.Keys)
      {
        try
        {
          // An unparsable key or a missing object throws here and becomes a DataException error
          // through the catch at the end.
          StandardActuatorObject actuatorObject = this.actuator.GetObject(int.Parse(key));
          // Types not listed here fall through with no check and are accepted.
          switch (actuatorObject.ObjectType)
          {
            // Numeric types are parsed as double, so "3.7" passes the number check and is only
            // compared against Min and Max.
            case StandardType.INT8:
              try
              {
                // double.Parse uses the current culture, so whether "3,7" or "3.7" counts as a
                // number depends on it. A null value throws in ToString and gives the
                // ExpectedNumber error.
                double.Parse(view.ViewData[key].ToString());
              }
              catch
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ExpectedNumber, Array.Empty<string>()), null);
                listValidateDataError.Add(mvcError);
                // This break leaves the switch, so the range check is skipped after a parse
                // failure.
                break;
              }
              // Bounds are compared as double and are inclusive; for example, with Min -128 and
              // Max 127, "127" passes and "127.5" fails.
              if (double.Parse(view.ViewData[key].ToString()) > ((Domain.Actuator.DataType.INT8) actuatorObject).Max || double.Parse(view.ViewData[key].ToString()) < ((Domain.Actuator.DataType.INT8) actuatorObject).Min)
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ValueRangeFail, new string[2]
                {
                  ((Domain.Actuator.DataType.INT8) actuatorObject).Min.ToString(),
                  ((Domain.Actuator.DataType.INT8) actuatorObject).Max.ToString()
                }), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              break;
            case StandardType.INT16:
              try
              {
                double.Parse(view.ViewData[key].ToString());
              }
              catch
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ExpectedNumber, Array.Empty<string>()), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              // Only here the upper bound is compared through a float parse; the lower bound uses
              // double as elsewhere.
              if ((double) float.Parse(view.ViewData[key].ToString()) > ((Domain.Actuator.DataType.INT16) actuatorObject).Max || double.Parse(view.ViewData[key].ToString()) < ((Domain.Actuator.DataType.INT16) actuatorObject).Min)
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ValueRangeFail, new string[2]
                {
                  ((Domain.Actuator.DataType.INT16) actuatorObject).Min.ToString(),
                  ((Domain.Actuator.DataType.INT16) actuatorObject).Max.ToString()
                }), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              break;
            case StandardType.UINT8:
              try
              {
                double.Parse(view.ViewData[key].ToString());
              }
              catch
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ExpectedNumber, Array.Empty<string>()), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              if (double.Parse(view.ViewData[key].ToString()) > ((Domain.Actuator.DataType.UINT8) actuatorObject).Max || double.Parse(view.ViewData[key].ToString()) < ((Domain.Actuator.DataType.UINT8) actuatorObject).Min)
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ValueRangeFail, new string[2]
                {
                  ((Domain.Actuator.DataType.UINT8) actuatorObject).Min.ToString(),
                  ((Domain.Actuator.DataType.UINT8) actuatorObject).Max.ToString()
                }), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              break;
            case StandardType.UINT16:
              try
              {
                double.Parse(view.ViewData[key].ToString());
              }
              catch
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ExpectedNumber, Array.Empty<string>()), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              if (double.Parse(view.ViewData[key].ToString()) > ((Domain.Actuator.DataType.UINT16) actuatorObject).Max || double.Parse(view.ViewData[key].ToString()) < ((Domain.Actuator.DataType.UINT16) actuatorObject).Min)
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ValueRangeFail, new string[2]
                {
                  ((Domain.Actuator.DataType.UINT16) actuatorObject).Min.ToString(),
                  ((Domain.Actuator.DataType.UINT16) actuatorObject).Max.ToString()
                }), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              break;
            case StandardType.UINT32:
              try
              {
                double.Parse(view.ViewData[key].ToString());
              }
              catch
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ExpectedNumber, Array.Empty<string>()), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              if (double.Parse(view.ViewData[key].ToString()) > ((Domain.Actuator.DataType.UINT32) actuatorObject).Max || double.Parse(view.ViewData[key].ToString()) < ((Domain.Actuator.DataType.UINT32) actuatorObject).Min)
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ValueRangeFail, new string[2]
                {
                  ((Domain.Actuator.DataType.UINT32) actuatorObject).Min.ToString(),
                  ((Domain.Actuator.DataType.UINT32) actuatorObject).Max.ToString()
                }), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              break;
            // Enum values are only checked for being non-null; a null value throws in ToString and
            // gives the unknown-error message.
            case StandardType.ENUM:
              try
              {
                // Any non-null value passes; it is not checked against the members of the enum.
                view.ViewData[key].ToString();
                break;
              }
              catch
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.UnknowError, Array.Empty<string>()), null);
                listValidateDataError.Add(mvcError);
                break;
              }
            // Unlike the numeric cases, a failed conversion does not break; the range check below
            // throws again and the outer catch adds a second DataException error for the key.
            case StandardType.DATE:
              try
              {
                // Convert.ToDateTime reads strings with the current culture. A null value gives
                // DateTime.MinValue rather than throwing, so it is caught only by the range check
                // below.
                Convert.ToDateTime(view.ViewData[key]);
              }
              catch
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ExpectedDate, Array.Empty<string>()), null);
                listValidateDataError.Add(mvcError);
              }
              if (Convert.ToDateTime(view.ViewData[key]) > ((Domain.Actuator.DataType.DATE) actuatorObject).Max || Convert.ToDateTime(view.ViewData[key]) < ((Domain.Actuator.DataType.DATE) actuatorObject).Min)
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ValueRangeFail, new string[2]
                {
                  ((Domain.Actuator.DataType.DATE) actuatorObject).Min.ToString(),
                  ((Domain.Actuator.DataType.DATE) actuatorObject).Max.ToString()
                }), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              break;
            // Same flow as DATE: a bad time yields both an ExpectedTime error and a DataException
            // error.
            case StandardType.TIME:
              try
              {
                // The value is converted to a full DateTime, just as for DATE, before it is
                // compared with Min and Max.
                Convert.ToDateTime(view.ViewData[key]);
              }
              catch
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ExpectedTime, Array.Empty<string>()), null);
                listValidateDataError.Add(mvcError);
              }
              if (Convert.ToDateTime(view.ViewData[key]) > ((Domain.Actuator.DataType.TIME) actuatorObject).Max || Convert.ToDateTime(view.ViewData[key]) < ((Domain.Actuator.DataType.TIME) actuatorObject).Min)
              {
                MVCError mvcError = new MVCError(key, MVCErrorType.ValueInsertedNotValid, LanguageManager.getString(LanguageManager.Message.ValueRangeFail, new string[2]
                {
                  ((Domain.Actuator.DataType.TIME) actuatorObject).Min.ToString(),
                  ((Domain.Actuator.DataType.TIME) actuatorObject).Max.ToString()
                }), null);
                listValidateDataError.Add(mvcError);
                break;
              }
              break;
          }
        }
        catch (Exception ex)
        {
          // This also catches a second failed conversion in the DATE and TIME cases, so such a key
          // reports two errors.
          MVCError mvcError = new MVCError(key, MVCErrorType.DataException, ex.Message, null);
          listValidateDataError.Add(mvcError);
        }
      }
    }
  }
}
