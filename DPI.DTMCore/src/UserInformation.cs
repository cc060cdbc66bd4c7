/*
 * Reads an FDTUserInformation XML document through the FdtXmlParser base. LoadXml accepts a
 * document only if it parses and has an FDTUserInformation element. Each getter then reads one
 * attribute of that element and logs when it is missing or empty. The text getters return the
 * attribute as found, while GetAdministrator and GetOemService parse an integer and return -1 when
 * the attribute is missing or not a number. DtmUser builds its properties from these getters.
 */
using System;
using System.Xml.Linq;

namespace SOLRELIO.DTM
{
    public class UserInformation : FdtXmlParser
    {
        public UserInformation(string schemaPath)
            : base(schemaPath)
        {
        }

        public override bool LoadXml(string xmlString)
        {
            bool retValue = base.LoadXml(xmlString);

            if (retValue)
            {
                XElement userInformationElement = GetElement("FDTUserInformation");

                if (userInformationElement == null)
                {
                    // A well-formed document of another kind is rejected here, even though the
                    // base load succeeded.
                    retValue = false;
                }
            }

            return retValue;
        }

        public string GetProjectName()
        {
            string projectName = null;

            projectName = GetAttribute("projectName", "FDTUserInformation");

            if (string.IsNullOrEmpty(projectName))
            {
                Log.Error("UserInformation::GetProjectName: Failed to get the projectName Attribute");
            }

            return projectName;
        }

        public string GetUserName()
        {
            string userName = null;

            userName = GetAttribute("userName", "FDTUserInformation");

            if (string.IsNullOrEmpty(userName))
            {
                Log.Error("UserInformation::GetUserName: Failed to get the userName Attribute");
            }

            return userName;
        }

        public string GetUserLevel()
        {
            string userLevel = null;

            // DtmUser passes this value to Enum.Parse ignoring case, so a missing or empty value
            // makes that parse throw rather than yield a default level.
            userLevel = GetAttribute("userLevel", "FDTUserInformation");

            if (string.IsNullOrEmpty(userLevel))
            {
                Log.Error("UserInformation::GetUserLevel: Failed to get the userLevel Attribute");
            }

            return userLevel;
        }

        public string GetLoginLocation()
        {
            string loginLocation = null;

            loginLocation = GetAttribute("loginLocation", "FDTUserInformation");

            if (string.IsNullOrEmpty(loginLocation))
            {
                Log.Error("UserInformation::GetLoginLocation: Failed to get the loginLocation Attribute");
            }

            return loginLocation;
        }

        public string GetSessionDescription()
        {
            string sessionDescription = null;

            sessionDescription = GetAttribute("sessionDescription", "FDTUserInformation");

            if (string.IsNullOrEmpty(sessionDescription))
            {
                Log.Error("UserInformation::GetSessionDescription: Failed to get the sessionDescription Attribute");
            }

            return sessionDescription;
        }

        public int GetAdministrator()
        {
            // -1 marks a missing or non-numeric attribute. DtmUser treats only 1 as true, so -1, 0
            // and 2 all become false.
            int administrator = -1;
            string strAdministrator = GetAttribute("administrator", "FDTUserInformation");
            if (string.IsNullOrEmpty(strAdministrator))
            {
                Log.Error("UserInformation::GetAdministrator: strAdministrator attribute is NULL, Failed to get administrator attribute");
                return administrator;
            }

            if (!int.TryParse(strAdministrator, out administrator))
            {
                Log.Error("UserInformation::GetAdministrator: Failed to Parse strAdministrator attribute, FdtXmlParser Pointer is NULL");
                // TryParse leaves 0 on failure, and this reassignment keeps the invalid result at
                // -1 rather than 0: yes gives -1, while 1 gives 1.
                administrator = -1;
            }

            return administrator;
        }

        public int GetOemService()
        {
            // Same parsing and -1 result as GetAdministrator, applied to the oemService attribute.
            int oemService = -1;
            string strOemService = GetAttribute("oemService", "FDTUserInformation");

            if (string.IsNullOrEmpty(strOemService))
            {
                Log.Error("UserInformation::GetOemService: strOemService attribute is NULL, Failed to get oemService attribute");
                return oemService;
            }

            if (!int.TryParse(strOemService, out oemService))
            {
                Log.Error("UserInformation::GetOemService: Failed to Parse strOemService attribute, FdtXmlParser Pointer is NULL");
                oemService = -1;
            }

            return oemService;
        }
    }
}
