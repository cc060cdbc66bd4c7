/*
 * Defines byte response codes as static readonly fields, grouped as communication errors, static
 * data response codes and device status flags; nothing here maps or interprets them, so callers
 * compare received bytes against these values directly.
 */
using System;
using System.Collections.Concurrent;

namespace SOLRELIO.FF
{
   public class CommErrorCode
    {

       public CommErrorCode() 
       {
        
       }

       /// <summary>
       /// Each communication error code below is this high bit OR one lower bit, e.g. 0x80 | 0x10 =
       /// 144 for framing.
       /// </summary>
       public static readonly byte COMMUNICATION_ERROR = 0x80;

       //Response Code (Device Detected)Static Data Transfer Error Response Codes (Continued)

       // 5.6.7 Comm Error -128
       public static readonly byte COM_ERR_UNDEFINED = ((1 << 7) | 1);  //129// COMMUNICATION_ERROR + 0x01
       public static readonly byte COM_ERR_BUFFER_OVERFLOW = ((1 << 7) | (1 << 1)); //130  // COMMUNICATION_ERROR + 0x02
       public static readonly byte COM_ERR_RESERVED = ((1 << 7) | (1 << 2)); //132 // COMMUNICATION_ERROR + 0x04
       public static readonly byte COM_ERR_LONGITUD_PARITY = ((1 << 7) | (1 << 3));//136  // COMMUNICATION_ERROR + 0x08
       public static readonly byte COM_ERR_FRAMING = ((1 << 7) | (1 << 4)); //144 // COMMUNICATION_ERROR + 0x10
       public static readonly byte COM_ERR_RCVR_OVERRUN = ((1 << 7) | (1 << 5)); //160 // COMMUNICATION_ERROR + 0x20
       public static readonly byte COM_ERR_VERTICAL_PARITY = ((1 << 7) | (1 << 6)); //192 // COMMUNICATION_ERROR + 0x40
       /// <summary>
       /// Zero means no error and shares no bits with the communication codes.
       /// </summary>
       public static readonly byte ERR_NONE = 0;

       // Static Data Response Codes Only
       public static readonly byte ERR_INVALID_SELECTION = 2;
       public static readonly byte ERR_PARAMETER_TOO_LARGE = 3;
       public static readonly byte ERR_PARAMETER_TOO_SMALL = 4;
       public static readonly byte ERR_TOO_FEW_DATA_BYTES = 5;
       public static readonly byte ERR_XMTR_SPECIFIC = 6;
       public static readonly byte ERR_WRITE_PROTECTED = 7;
       public static readonly byte WARN_SET_NEAREST = 8;
       public static readonly byte MULTIDROP_MODE = 11;

 
       public static readonly byte ERR_ACCESS_RESTRICTED = 16;

       // Device Status Flags
       public static readonly byte ERR_BUSY = 32;
       /// <summary>
       /// Both status flags are single bits, so either can be tested with a bitwise AND.
       /// </summary>
       public static readonly byte ERR_NO_COMMAND = 64;

       
    }
}
