/*
 * Checks at run time that the method calling DemandStrongNamedCaller was itself called from an
 * allowed assembly, and throws SecurityException otherwise. DemandStrongNamedCaller reads the two
 * stack frames above it. Demand applies the allow rules in order, and BytesToHex turns each
 * assembly's public key into a hex string so the two keys can be compared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Text;

namespace DwmNative
{
    static class AssemblyCallerGuard
    {
        public static void DemandStrongNamedCaller()
        {
            // Frame 1 is the method that called this guard, which is the protected method. Frame 2
            // is whoever called that method, so the guard must be invoked directly from the method
            // it protects.
            Assembly callee = new StackFrame(1).GetMethod().Module.Assembly;
            Assembly caller = new StackFrame(2).GetMethod().Module.Assembly;
            Demand(callee, caller);
        }

        private static void Demand(Assembly callee, Assembly caller)
        {
            List<string> whiteList = new List<string>();
            whiteList.Add("mscorlib");
            whiteList.Add("System.Web.Services");
            AssemblyName calleeName = callee.GetName();
            AssemblyName caller1Name = caller.GetName();
            // Three early exits run before any key is read: the same full assembly name, or a
            // callee or caller whose simple name is on the list. Only after these does an unsigned
            // assembly cause an exception.
            if (caller1Name.FullName == calleeName.FullName)
                return;
            if (whiteList.Contains(calleeName.Name))
                return;
            if (whiteList.Contains(caller1Name.Name))
                return;
            // The caller's key is converted first, so when both assemblies are unsigned the
            // exception names the caller.
            string caller1ID = BytesToHex(caller1Name);
            string calleeID = BytesToHex(calleeName);
            if (caller1ID != calleeID)
                throw new SecurityException("Strong Name Call Demand failure.  Sorry, you are not allowed access to this method call. Caller:" + caller1Name.Name + " Callee:" + calleeName.Name);
        }

        private static string BytesToHex(AssemblyName name)
        {
            byte[] key = name.GetPublicKey();
            // An empty public key means the assembly has no strong name, so there is nothing to
            // compare.
            if (key.Length == 0)
                throw new SecurityException(name.Name + " is not strong named");
            StringBuilder sb = new StringBuilder(key.Length * 2);
            foreach (byte part in key)
                sb.Append(part.ToString("x2", CultureInfo.InvariantCulture));
            return sb.ToString().ToLowerInvariant();
        }
    }
}
