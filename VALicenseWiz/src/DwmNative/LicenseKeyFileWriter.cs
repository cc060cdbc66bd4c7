/*
 * Writes a plain-text license key file whose key is built from two sources: characters picked from
 * the registry's registration code, and characters from an uppercase MD5 hash of a fixed string
 * mixed with random characters. CreateLicenseFile is the only public entry point and runs three
 * private steps in a fixed order. GenerateHashValue fills the hash and the three code parts,
 * CreateKeyWithValidCode overwrites m_LicenseKey with an 8-character block, and GenerateKey
 * appends three more space-led 8-character blocks. The steps share state through instance fields,
 * and failures are logged rather than thrown; only CreateLicenseFile reports one, by returning
 * false.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.IO;

using PRINENOR.LorsaVan.LicenseWizardUtility;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;

namespace DwmNative
{
    class LicenseKeyFileWriter
    {
        /// <summary>        
        /// IN - string constant               
        /// OUT - string constant        
        /// m_LicenseKey - created license key        
        /// m_Hash - created hash value of the TRIAL string        
        /// m_RandomString - random string        
        /// m_RandomCounter - counter for random key        
        /// m_cPart1 - part of the registration code        
        /// m_cPart2 - part of the registration code        
        /// m_cPart3 - part of the registration code        
        /// </summary>         

        private string IN = "IN";
        private string OUT = "OUT";

        /// <summary>
        /// Built in two stages: CreateKeyWithValidCode replaces it with 8 characters, then
        /// GenerateKey appends to it. If the first stage throws, the earlier value is kept and
        /// appended to, so on a fresh instance the key then starts with a space.
        /// </summary>
        private string m_LicenseKey = string.Empty;
        private char[] m_Hash;
        private char[] m_RandomString;
        private int m_RandomCounter;

        /// <summary>
        /// Filled by GenerateHashValue from the registration code. They stay empty if the code is
        /// absent or rejected, which later makes CreateKeyWithValidCode fail on an empty array.
        /// </summary>
        private string m_cPart1 = string.Empty;
        private string m_cPart2 = string.Empty;
        private string m_cPart3 = string.Empty;

        private void GenerateHashValue()
        {
            try
            {


                // m_Hash supplies positions 2, 4 and 6 of GenerateKey's blocks. Its content is the
                // same on every run, so only the random characters and the letter prefix vary.
                m_Hash = Utilities.MD5Hash("TRIAL").ToUpper().ToCharArray();
                m_RandomString = RandomStringGenerator.GenerateRandomString(32).ToCharArray();
                m_RandomCounter = 0;

                if (RegistryDetails.DicRegValues.ContainsKey("Registration code"))
                {
                    string regCode = RegistryDetails.DicRegValues["Registration code"];
                    int regPosition = 0;

                    //Validate the registration code
                    string[] regArr = regCode.Split('-');
                    // The code is used only when its first character is a digit and it splits into
                    // at least three dash-separated segments. Otherwise the parts keep their
                    // earlier values and nothing is logged.
                    if (int.TryParse(regCode.Substring(0, 1), out regPosition) && regArr.Length > 2)
                    {
                        string cPartType1 = regArr[0];
                        string cPartType2 = regArr[1];
                        string cPartType3 = regArr[2];

                        // The parity of the leading digit picks the windows: even takes chars 5-8
                        // of the first segment and chars 4-8 of the second and third, while odd
                        // shifts every window two places right. A segment too short for its window
                        // throws, which the catch logs, and any part already assigned keeps its
                        // new value.
                        if (regPosition % 2 == 0)
                        {
                            this.m_cPart1 = cPartType1.Substring(5, 4);
                            this.m_cPart3 = cPartType3.Substring(4, 5);
                            this.m_cPart2 = cPartType2.Substring(4, 5);
                        }
                        else
                        {
                            this.m_cPart1 = cPartType1.Substring(7, 4);
                            this.m_cPart3 = cPartType3.Substring(6, 5);
                            this.m_cPart2 = cPartType2.Substring(6, 5);
                        }
                    }
                }
                else
                {
                    SOLRELIO.Log.Error(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), "Key not present.");
                }

                // OUT is logged both on success and after the missing-key error, but no matching
                // IN entry is logged in this method.
                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), OUT);

            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), ex.Message);

            }

        }
        /// <summary>       
        /// GenerateKey method       
        /// This is a utility method, which is used to generate     
        /// key in a random manner        
        /// </summary>               

        private void GenerateKey()
        {

            // Both arrays come from GenerateHashValue, so this method must run after it; if either
            // is null the key is left unchanged.
            if (m_Hash != null && m_RandomString != null)
            {
                Random r = new Random();

                // Three blocks are made, with hash offsets 4, 8 and 12, each led by a space. When
                // the first block exists, the final key has the form XXXXXXXX XXXXXXXX XXXXXXXX
                // XXXXXXXX, 35 characters long.
                for (int i = 1; i < 4; ++i)
                {
                    // x ranges over 0 to 8, so the block's first letter is A to I, and the parity
                    // of x chooses which end of the hash is read.
                    int x = r.Next(9);
                    char[] randomString = RandomStringGenerator.GenerateRandomString(8).ToCharArray();

                    m_LicenseKey = m_LicenseKey + ' ' + this.BuildKeyInEvenPosition(x, i * 4, randomString);
                }
            }
        }

        private string BuildKeyInEvenPosition(int letterOffset, int hashIndex, char[] randomString)
        {
            string prefix;
            StringBuilder builder;
            builder = new StringBuilder();

            // The letter is 'A' plus letterOffset; for example, offset 3 gives 'D', and odd
            // offsets like this read the hash from its end.
            prefix = Convert.ToChar(65 + letterOffset).ToString();
            builder.Append(prefix);

            // Positions 2, 4 and 6 take consecutive hash characters, and positions 1, 3, 5 and 7
            // take the same positions of randomString, so each block is 8 characters and
            // randomString[0] is not used. With hashIndex 8, an even offset reads m_Hash[8], [9],
            // [10], and an odd offset reads m_Hash[len-9], [len-10], [len-11].
            for (int i = 1; i < 8; i++)
            {

                if (i % 2 == 0)
                {
                    if (letterOffset % 2 == 0)
                    {
                        builder.Append(m_Hash[hashIndex]);
                    }
                    else
                    {
                        builder.Append(m_Hash[m_Hash.Length - 1 - hashIndex]);
                    }

                    hashIndex = hashIndex + 1;
                }
                else
                {
                    builder.Append(randomString[i]);
                }
            }

            return builder.ToString();
        }

        private void CreateKeyWithValidCode()
        {

            try
            {
                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), IN);

                char[] randomArray = RandomStringGenerator.GenerateRandomString(8).ToCharArray();
                // Joined in the order part1, part3, part2; with parts of 4, 5 and 5 characters
                // this is 14 long.
                char[] regArray = (m_cPart1 + m_cPart3 + m_cPart2).ToCharArray();
                char[] encryptedArray = new char[8];

                bool numbers = false;
                // Whether the first random character is a digit decides which end of regArray is
                // read, and that character is kept at position 0 of the key.
                if (char.IsNumber(randomArray[0]))
                {
                    numbers = true;
                }
                else
                    numbers = false;

                encryptedArray[0] = randomArray[0];
                for (int i = 1; i < 8; i++)
                {

                    
                        // Even positions copy random characters, and odd positions take
                        // registration characters. With a 14-character regArray, a digit lead
                        // reads indices 12, 10, 8, 6; otherwise it reads 1, 3, 5, 7. A regArray
                        // that is too short, such as an empty one when no code was read, throws
                        // here, and the catch leaves m_LicenseKey unreplaced.
                        if (i % 2 == 0)
                        {
                            encryptedArray[i] = randomArray[i];

                        }
                        else if(numbers)
                        {
                            encryptedArray[i] = regArray[regArray.Length - 1 - i];
                        }
                        else
                        {
                            encryptedArray[i] = regArray[i];
                        }
                    
                }

                m_LicenseKey = new string(encryptedArray);
                

                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), OUT);


               

            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), ex.Message);
            }

        }

        /// <summary>
        /// Returns true only when the file is written. Any exception that reaches this method, from
        /// GenerateKey, the registry lookups or the file write, is logged and gives false.
        /// </summary>
        public bool CreateLicenseFile(string licenseKeyPath)
        {
            try
            {
                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), IN);
                // Order matters here. The hash and code parts must exist before any block is
                // built, and CreateKeyWithValidCode replaces m_LicenseKey, so it must run before
                // GenerateKey appends.
                this.GenerateHashValue();
                this.CreateKeyWithValidCode();
                this.GenerateKey();

                // The writer creates or truncates the file before the content is built, so a
                // failed registry lookup below still leaves an emptied file behind.
                using (StreamWriter writer = new StreamWriter(licenseKeyPath))
                {

                    StringBuilder keyFileContent = new StringBuilder();
                    keyFileContent.Append("LorsaVan License Key File - " + DateTime.Now.ToString("d MMM yyyy") + Environment.NewLine + Environment.NewLine);
                    keyFileContent.Append("License Key: " + m_LicenseKey + Environment.NewLine + Environment.NewLine);
                    keyFileContent.Append("Contact Name: " + RegistryDetails.DicRegValues["Contact Name"] + Environment.NewLine);
                    keyFileContent.Append("Company: " + RegistryDetails.DicRegValues["Company"] + Environment.NewLine);
                    // The Site line is filled from the Country registry value.
                    keyFileContent.Append("Site: " + RegistryDetails.DicRegValues["Country"] + Environment.NewLine);
                    keyFileContent.Append("Serial Number: " + RegistryDetails.DicRegValues["Serial Number"] + Environment.NewLine + Environment.NewLine);
                    keyFileContent.Append("Instructions:" + Environment.NewLine);
                    keyFileContent.Append("To activate your License, you must run License Wizard to enable the license of your installed LorsaVan software." + Environment.NewLine + Environment.NewLine);
                    keyFileContent.Append("To enter your License Key:" + Environment.NewLine + Environment.NewLine);
                    keyFileContent.Append("Step 1:  Run License Wizard from the LorsaVan Programs group on your Start-Programs Menu." + Environment.NewLine);
                    keyFileContent.Append("Step 2:  Click on the Enter License Key button." + Environment.NewLine);
                    keyFileContent.Append("Step 3:  Click on the Import from file button to import this file." + Environment.NewLine);
                    keyFileContent.Append("Step 4:  Follow the wizard steps to activate your license." + Environment.NewLine);
                    // WriteLine writes the builder's text and adds one more line break at the end.
                    writer.WriteLine(keyFileContent);

                }


                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), OUT);
                return true;

            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), ex.Message);
                return false;
            }


        }

        /// <summary>
        /// Builds the log name of the given method.
        /// </summary>
        private static string GetCurrentMethodInfo(MethodBase method)
        {
            // Produces a log source of the form assembly name, then LicenseKeyFileWriter, then the
            // method name, such as CreateLicenseFile, joined by dots.
            return Assembly.GetExecutingAssembly().GetName().Name + "." + method.DeclaringType.Name + "." + method.Name;
        }
    }
}
