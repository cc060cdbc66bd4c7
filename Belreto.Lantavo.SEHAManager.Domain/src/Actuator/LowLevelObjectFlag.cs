using System;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator 
{
    /// <summary>
    /// Flags used to identify LowLevelObject/ParameterList/Command and rules of objects.
    /// R/W/A/b/S/P/N/Q/I/C
    /// 
    /// READ/WRITE/USER_DEFINED/BIT/SIMPLE/PROGRAM/HOLE/QUEUE/I(?)/COMPLEX
    /// </summary>
    [Flags]
    public enum LowLevelObjectFlag
    {
        /// <summary>
        /// This is a [Flags] enum, so each member is a distinct power of two and members can be
        /// combined with bitwise OR.
        /// </summary>
        None = 0,
        R = 1, //Sola Lettura.
        W = 2, //In scrittura e lettura.
        A = 4, //Parametri utente.
        B = 8, //Ogni bit e considerato un parametro a se.
        Z = 16,//Non garantisce lo stato di readonly o R/W.
        S = 32,//il valore del parametro è solamente un contenuto che non fa capo ad un nome di parametro o comando.
        P = 64,//Parametri di programmazione, ovvero che possono effettuare letture e scritture a piacimento.
        N = 128,//Parametri da non ruotare.
        Q = 256,//Parametri di tipo coda.
        I = 512,
        C = 1024,//Elemento complesso
    }
}
