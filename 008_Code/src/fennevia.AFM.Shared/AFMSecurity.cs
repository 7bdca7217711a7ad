using fennevia.AFM.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;

namespace fennevia.AFM.Shared
{
    /// <summary>
	/// Provides a set of security methods for ensuring that an instance of ACT! Link for MYOB software has been correctly registered by an end user.
    /// Note that ACT! Link for MYOB is not copy protected in any way but is merely registered at installation in order to activate certain features.
	/// </summary>
	/// <example>The following example describes a typical registration process:
	/// <list type="number">
	///		<item><description>User has purchased the product. AFMActivatorClient prompts the user to enter S/No and client details.</description></item>
	///		<item><description>AFMActivatorClient generates an Install ID and sends it to a license server along with the registration information.</description></item>
	///		<item><description>License server validates S/No supplied, creates a customer profile for the installation creating a Unique Customer ID
	///		and stores the customer's registration details in the database.</description></item>
	///		<item><description>The AFMActivatorClient stores the Install ID as REG_SZ in HKEY_LOCAL_MACHINE\SOFTWARE\FenneVia\BridgeForMYOB\InstallID
	///		and stores a Program Registration key under HKEY_LOCAL_MACHINE\SOFTWARE\FenneVia\BridgeForMYOB\ProgReg</description></item>
	///		<item><description>ACT! Link plugin, AFMClient reads registration details from the Registry Hives and validates it.</description></item>
    ///		<item><description>AFMClient loads and initializes an AFMFeatureManager instance allowing the user to access additional features as requested.</description></item>
	/// </list>
	/// </example>
    public class AFMSecurity
    {
        private const int g_MaxCodeNum = 34;
        /// <summary>
        /// Serial parts. With a dash after every fourth part the text is 14 + 3 = 17 characters,
        /// e.g. XXXX-XXXX-XXXX-XX.
        /// </summary>
        private const int g_SerialNumLen = 14;
        /// <summary>
        /// Unlock key parts, giving 16 + 4 dashes + 2 CRC characters = 22 characters. It is also
        /// used as the TripleDES key length in bytes.
        /// </summary>
        private const int g_ProdCodeLen = 16;
        /// <summary>
        /// Install ID parts, giving 26 + 6 dashes = 32 characters.
        /// </summary>
        private const int g_InstallIDLen = 26;
        private static RandomNumberGenerator NumberGenerator = RandomNumberGenerator.Create();

        const string Crypt = "CRYPT_PASSWORD_PLACEHOLDER";

        #region DLLs Imports

        /// <summary>
        /// This method retrieves volume inidentifying the file system.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern long GetVolumeInformation(
            string PathName,
            System.Text.StringBuilder VolumeNameBuffer,
            UInt32 VolumeNameSize,
            ref UInt32 VolumeSerialNumber,
            ref UInt32 MaximumComponentLength,
            ref UInt32 FileSystemFlags,
            System.Text.StringBuilder FileSystemNameBuffer,
            UInt32 FileSystemNameSize);
        #endregion
        
        /// <summary>
        /// Converts a string URL so that special characters are encoded. Letters, digits and the characters + - . / : ? are kept as they are.
        /// </summary>
        /// <param name="strURL">A Uniform Resource Locator to be encoded</param>
        /// <returns>A URL-encoded string value</returns>
        public static string URLEncode(string strURL)
        {
            string strTempX;
            int lngCounter;
            string strURLEncode;
            char cDum;
            
            // Make characters in URL uppercase
            strTempX = strURL.ToUpper();

            // Clear string
            strURLEncode = null;

            // The upper-cased copy is used only to classify each character. The original character
            // is what gets appended, so case is kept. A null strURL throws on ToUpper, and an
            // empty one returns null because strURLEncode starts as null.
            for (lngCounter = 0; lngCounter < strTempX.Length; lngCounter++)
            {
                cDum = strTempX[lngCounter];

                if ((cDum >= 'A' && cDum <= 'Z') || (cDum >= '0' && cDum <= '9'))
                {
                    strURLEncode = strURLEncode + strURL[lngCounter];
                    continue;
                }

                switch (cDum)
                {
                    case '+':
                    case '-':
                    case '.':
                    case '/':
                    case ':':
                    case '?':
                        strURLEncode = strURLEncode + strURL[lngCounter];
                        break;
                    default:
                        // Hex of the UTF-16 code unit, lower case and at least two digits: a space
                        // becomes %20. Units above 0xFF give more than two digits.
                        strURLEncode = strURLEncode + string.Format("%{0:x2}", (int)strURL[lngCounter]);
                        break;
                }
            }

            return strURLEncode;
        }

        /// <summary>
        /// Retrieves a unique volume serial number for the specified drive. This serial number will be different for each hard-drive volume.
        /// </summary>
        /// <param name="strDriveLetter">The drive letter for which you wish to retrieve the volume serial number.</param>
        /// <returns>A unique serial number of the drive volume you wish to access.</returns>
        private static string GetVolumeSerial(string strDriveLetter)
        {
            UInt32 serNum = 0;
            UInt32 maxCompLen = 0;
            System.Text.StringBuilder VolLabel = new System.Text.StringBuilder(256);// Label
            UInt32 VolFlags = 0;
            System.Text.StringBuilder FSName = new System.Text.StringBuilder(256);// File System Name
            // Expects a bare drive letter: "C" becomes "C:\".
            strDriveLetter += @":\";// Drive ID

            // The return value is not checked. If the call fails, serNum stays 0 and the method
            // returns "0".
            GetVolumeInformation(strDriveLetter, VolLabel, (UInt32)VolLabel.Capacity, ref serNum, ref maxCompLen, ref VolFlags, FSName, (UInt32)FSName.Capacity);
            return Convert.ToString(serNum);
        }

        /// <summary>
        /// An empty code counts as failure even when VolumeInfo reports success.
        /// </summary>
        private static bool GetVolumeIDCode(out string strVolumeIDCode)
        {
            VolumeInfo VolInfo = new VolumeInfo();
            strVolumeIDCode = "";
            bool result = VolInfo.GetVolumeIDCode(ref strVolumeIDCode);

            if (string.IsNullOrEmpty(strVolumeIDCode))
            {
                return false;
            }

            return result;
        }
        
        /// <summary>
        /// Maps 0-33 to one code character. 0-9 stay digits, and 10 onwards count from 'A' skipping
        /// 'I' and 'O'. Negative input becomes '0', and values above 34 are clamped to 34.
        /// </summary>
        private static char ToCodeChar(int lNum)
        {
            // Convert integer (0 - 33) to base 34 character'
            int lOffset = 0;
            char result;
            
            if (lNum < 0)
            {
                lNum = 0;
            }
            if (lNum < 10)
            {
                lOffset = lNum;
                return lOffset.ToString()[0];
            }

            if (lNum > g_MaxCodeNum)
            {
                lNum = g_MaxCodeNum;
            }
        
            // Example: 18 gives 65 + 8 = 73 ('I'), bumped to 74 'J'. 23 gives 78, bumped to 79 and
            // then 80 'P'. 33 ends at 90 'Z'.
            lOffset = 65 + lNum - 10;
            if (lOffset >= 73)
            {
                lOffset = lOffset + 1;
            }
            if (lOffset >= 79)
            {
                lOffset = lOffset + 1;
            }
            
            result = (char)lOffset;
            return result;
        }

        private static int FromCodeChar(char codeChar)
        {        
            // Convert base 34 character to integer (0 - 33)
            int lOffset = 0;
            int result;

            if (codeChar >= '0' & codeChar <= '9')
            { 
                result = int.Parse(codeChar.ToString());
                return result;
            }
        
            if (codeChar > 'I')
            {
                lOffset = 1;
            }
            
            if (codeChar > 'O')
            {
                lOffset = lOffset + 1;
            }		
            
            // Example: 'J' is 74 - 65 + 10 - 1 = 18, and 'P' is 80 - 55 - 2 = 23.
            result = ((int)codeChar - 65 + 10) - lOffset;
            return result;
        }

        /// <summary>
        /// Appends '-' after every fourth character, including after the last one when the count is
        /// a multiple of 4. 14 parts give 17 characters with no trailing dash; 16 parts give 20
        /// characters ending in '-'.
        /// </summary>
        private static string CreateCodeString(List<int> arCodePart)
        {
            int lCounter = 0;
            string strCode = "";
            // Convert each element into base34 character
            for (lCounter = 0; lCounter < arCodePart.Count; lCounter++)
            {
                strCode = strCode + ToCodeChar(arCodePart[lCounter]);
    
                if ((lCounter + 1) % 4 == 0)
                {
                    strCode = strCode + "-";
                }
            }

            return strCode;
        }

        /// <summary>
        /// Drops every '-' wherever it sits, so the number of values depends on how many dashes
        /// there are, not where they are.
        /// </summary>
        private static List<int> GetSerialNumArray(string strSerialNum)
        {
            int lCounter = 0;
            char cDum;
            List<int> arResult = new List<int>();

            strSerialNum = strSerialNum.ToUpper();

            for (lCounter = 0; lCounter < strSerialNum.Length; lCounter++)
            {
                cDum = Convert.ToChar(strSerialNum.Substring(lCounter, 1));
                if (cDum != '-')
                {
                    arResult.Add(FromCodeChar(cDum));
                }
            }

            return arResult;
        }
        
        /// <summary>
        /// For a 32-character install ID, dropping the last 3 leaves 29 characters containing 5
        /// dashes. That gives 24 values, and the two zeros make the 26 that GenerateCodeParts
        /// indexes; its table entries 25 and 26 read those zeros.
        /// </summary>
        private static List<int> SplitInstallIDIntoParts(string strCode)
        {
            // Splits the install ID (without its last 3 characters) into an array of
            // integer elements (0 - 33) followed by two zero elements
            int lCounter = 0;
            char cDum;
            List<int> arResult= new List<int>();

            strCode = strCode.ToUpper();

            for (lCounter = 0; lCounter < (strCode.Length - 3); lCounter++)
            {
                cDum = Convert.ToChar(strCode.Substring(lCounter, 1));
                if (cDum != '-')
                {
                    arResult.Add(FromCodeChar(cDum));
                }
            }

            arResult.Add(0);
            arResult.Add(0);

            return arResult;
        }

        /// <summary>
        /// For a 22-character unlock key, dropping the last 3 removes the final dash and both CRC
        /// characters. This leaves the 16 parts GenerateCRC reads.
        /// </summary>
        private static List<int> SplitCodeIntoParts(string strCode)
        {
            // Splits a code (without its last 3 characters) into an array of
            // integer elements (0-33)
            int lCounter = 0;
            char cDum;
            List<int> arResult = new List<int>();

            strCode = strCode.ToUpper();

            for (lCounter = 0; lCounter < (strCode.Length - 3); lCounter++)
            {
                cDum = Convert.ToChar(strCode.Substring(lCounter, 1));
                if (cDum != '-')
                {
                    arResult.Add(FromCodeChar(cDum));
                }
            }

            return arResult;
        }

        /// <summary>
        /// Retrieves a code based on an end-user's volume configuration whereby a 3rd party license server can
        /// validate an intended 'machine'.
        /// </summary>
        /// <returns>A string value representing the volume ID code.</returns>
        public static string GetMachineCode()
        {
            // Both failures reach the caller as "Failed to generate an installation ID". A volume
            // failure becomes its InnerException.
            try
            {
                string strVolumeIDCode = "";

                if (!GetVolumeIDCode(out strVolumeIDCode))
                {
                    throw new Exception("Failed to get the volumne ID code from C drive");
                }

                return strVolumeIDCode;

            }
            catch (Exception ex)
            {
                throw new Exception("Failed to generate an installation ID", ex);
            }
        }

        /// <summary>
        /// Generates a new Install ID (Globally Unique Identifier Code) by combining a 14-character serial number with a 12-character volume ID.
        /// </summary>
        /// <param name="strSerialNum">A serial number (17 characters including hypens)</param>
        /// <returns>A string value representing the new Install ID</returns>
        public static string GenerateInstallID(string strSerialNum)
        {
            try
            {
                // Plain concatenation, with no check of the serial. The result passes ValidateRegs
                // only if it totals 32 characters with '-' at every fifth position.
                return strSerialNum + GetMachineCode();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to generate an installation ID", ex);
            }
        }

        /// <summary>
        /// Generates a client serial number that uniquely identifies an end-user. This method is uses a random algorithm to generate valid serial numbers.
        /// </summary>
        /// <returns>Serial Number</returns>
        public static string GenerateNewSerialNumber()
        {
            try
            {
                int[] arSerialPart = new int[g_SerialNumLen];
                int lCounter = 0;

                // Every part starts as a random value from 0 to 33.
                for (lCounter = 0; lCounter < g_SerialNumLen; lCounter++)
                {
                    arSerialPart[lCounter] = NextRandom(g_MaxCodeNum);		// Generate random number
                }

                // Parts 0, 1, 4, 7 and 8 are then overwritten as check values, and the order
                // matters. Part 4 uses the final parts 0 and 1, and part 8 uses the final parts 1,
                // 4 and 7.
                arSerialPart[0] = ((arSerialPart[5] + arSerialPart[6]) * (arSerialPart[6] + arSerialPart[11])) % g_MaxCodeNum;
                arSerialPart[1] = ((arSerialPart[2] + arSerialPart[9]) * (arSerialPart[11] + arSerialPart[13])) % g_MaxCodeNum;
                arSerialPart[4] = ((arSerialPart[0] + arSerialPart[2]) * (arSerialPart[1] + arSerialPart[10])) % g_MaxCodeNum;
                arSerialPart[7] = ((arSerialPart[2] + arSerialPart[3]) * (arSerialPart[12] + arSerialPart[11])) % g_MaxCodeNum;
                arSerialPart[8] = ((arSerialPart[1] + arSerialPart[4]) * (arSerialPart[7] + arSerialPart[12])) % g_MaxCodeNum;

                return CreateCodeString(arSerialPart.ToList());
            }
            catch
            {
                // Any failure yields an empty string rather than an exception.
                return "";
            }
        }

        /// <summary>
        /// Returns a value from 0 to maxValue - 1. maxValue must be positive, since zero would
        /// divide by zero.
        /// </summary>
        private static int NextRandom(int maxValue)
        {
            byte[] buffer = new byte[4];
            NumberGenerator.GetBytes(buffer);
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
        }

        /// <summary>
        /// Validates a serial number to ensure that it is genuinely supplied by AFM Software.
        /// </summary>
        /// <param name="strSerialNum">A serial number supplied by an end-user.</param>
        /// <returns>Whether or not the serial number supplied is genuine.</returns>
        public static bool IsValidSerialNum(string strSerialNum)
        {
            // Never throws. Null input, a wrong length, or too few parts all give false.
            try
            {
                if (string.IsNullOrEmpty(strSerialNum))
                {
                    return false;
                }
    
                // Exactly 17 characters are required. Dash positions are not checked here:
                // GetSerialNumArray drops the dashes, and fewer than 14 values makes the indexing
                // below throw, which the catch turns into false. Lower case is accepted.
                if (strSerialNum.Length != (g_SerialNumLen + g_SerialNumLen / 4))
                {
                    return false;
                }
            
                List<int> arSerialParts = GetSerialNumArray(strSerialNum);
                string strCode = CreateCodeString(arSerialParts);

                // These are the relations GenerateNewSerialNumber uses to set parts 8, 7, 4, 1 and
                // 0. All of them read final values, so the order of these checks does not matter.
                if ( ((arSerialParts[1] + arSerialParts[4]) * (arSerialParts[7] + arSerialParts[12])) % g_MaxCodeNum != arSerialParts[8])
                {
                    return false;
                }
                if ( ((arSerialParts[2] + arSerialParts[3]) * (arSerialParts[12] + arSerialParts[11])) % g_MaxCodeNum != arSerialParts[7])
                {
                    return false;
                }
                if ( ((arSerialParts[0] + arSerialParts[2]) * (arSerialParts[1] + arSerialParts[10])) % g_MaxCodeNum != arSerialParts[4])
                {
                    return false;
                }
                if ( ((arSerialParts[2] + arSerialParts[9]) * (arSerialParts[11] + arSerialParts[13])) % g_MaxCodeNum != arSerialParts[1])
                {
                    return false;
                }
                if ( ((arSerialParts[5] + arSerialParts[6]) * (arSerialParts[6] + arSerialParts[11])) % g_MaxCodeNum != arSerialParts[0])
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Generates a Cylic Redundancy Code value for a specific array of codeParts. Used to validate
        /// License Keys.
        /// </summary>
        /// <param name="codeParts">An array of characters that need to be validated based on a calculated CRC value.</param>
        /// <returns>Last two base34 characters corresponding to the calculated Cyclic Redundancy Code</returns>
        private static string GenerateCRC(List<int> codeParts)
        {
            // Generates a CRC for install ID
            long lNum1;
            long lNum2;
            // Reads parts 0-15, so the list needs at least 16 values. g_SerialNumLen here serves
            // only as index 14.
            long lCheckSum = codeParts[0] + codeParts[3] + 
            (codeParts[4] + codeParts[9]) + 
            (codeParts[12] * codeParts[8] + 
            (codeParts[2] + codeParts[11])) + 
            (codeParts[1] + codeParts[15] + 
            (codeParts[g_SerialNumLen] + codeParts[5])) + 
            (codeParts[6] + codeParts[13] + 
            codeParts[7] * codeParts[10]) % 
            (((g_MaxCodeNum * g_MaxCodeNum)));

            // Splits the checksum into two base-34 digits: 100 gives 2 and 32, i.e. "2Y".
            // GenerateUnlockKey and ValidateRegs both use this method, so both sides must keep
            // producing identical text.
            lNum1 = lCheckSum / g_MaxCodeNum;
            lNum2 = lCheckSum - lNum1 * g_MaxCodeNum;

            return ToCodeChar((int)lNum1).ToString() + ToCodeChar((int)lNum2);
        }

        /// <summary>
        /// Generates an Unlock key from a known Install ID.
        /// </summary>
        /// <param name="strInstallID">Install ID that uniquely identifies the end-user machine.</param>
        /// <returns>A 22-character Program Registration Key (PRK) is returned to be stored in the client's 
        /// Registration profile (Windows NT Registry).</returns>
        public static string GenerateUnlockKey(string strInstallID)
        {
            try
            {
                // The install ID becomes 26 values, which GenerateCodeParts turns into 16 new
                // values.
                List<int> arExternalKeyCodeParts = GenerateCodeParts(SplitInstallIDIntoParts(strInstallID));

                string RegKey = CreateCodeString(arExternalKeyCodeParts);

                string strCRC = GenerateCRC(arExternalKeyCodeParts);

                // The result has the shape XXXX-XXXX-XXXX-XXXX-CC: 20 characters from
                // CreateCodeString, trailing dash included, plus the 2 CRC characters.
                RegKey = RegKey + strCRC;

                return RegKey;
            }
            catch (Exception ex)
            {
                // Any failure, including an install ID too short to yield 26 values, is rethrown
                // with the install ID in the message.
                throw new Exception(string.Format("Failed to generate an unlock key from the install ID: {0}", strInstallID), ex);
            }
        }

        /// <summary>
        /// Generates a new array of code parts that are used for validation the Program Registration Key (PRK).
        /// </summary>
        /// <param name="arSerialPart">Array of characters of the Install ID.</param>
        /// <returns>New array of elements that are used for validating the PRK in the client</returns>
        private static List<int> GenerateCodeParts(List<int> arSerialPart)
        {
            // All arrays are 1-based, so row, column and element 0 are never used. Each of the
            // five rounds fills 16 values in pairs, and every value stays within 0-33, so
            // ToCodeChar never clamps them.
            int lCounter = 0;
            int lCounterX = 0;
            int lNum1 = 0;
            int lNum2 = 0;
            int lNum3 = 0;
            int lNum4 = 0;
            int lStep = 0;
            int[,] larAddSeq = new int[17, 5];
            int[] larPart1 = new int[17];
            int[] larPart2 = new int[17];
            int[] larPart3 = new int[17];
            int[] larPart4 = new int[17];
            int[] larPart5 = new int[17];

            // InstallID
            larAddSeq[1, 1] = 2;
            larAddSeq[1, 2] = 7;
            larAddSeq[1, 3] = 18;
            larAddSeq[1, 4] = 20;
            larAddSeq[2, 1] = 2;
            larAddSeq[2, 2] = 3;
            larAddSeq[2, 3] = 16;
            larAddSeq[2, 4] = 14;
            larAddSeq[3, 1] = 23;
            larAddSeq[3, 2] = 7;
            larAddSeq[3, 3] = 25;
            larAddSeq[3, 4] = 4;
            larAddSeq[4, 1] = 26;
            larAddSeq[4, 2] = 6;
            larAddSeq[4, 3] = 13;
            larAddSeq[4, 4] = 5;
            larAddSeq[5, 1] = 18;
            larAddSeq[5, 2] = 13;
            larAddSeq[5, 3] = 20;
            larAddSeq[5, 4] = 22;
            larAddSeq[6, 1] = 8;
            larAddSeq[6, 2] = 11;
            larAddSeq[6, 3] = 17;
            larAddSeq[6, 4] = 10;
            larAddSeq[7, 1] = 10;
            larAddSeq[7, 2] = 21;
            larAddSeq[7, 3] = 5;
            larAddSeq[7, 4] = 24;
            larAddSeq[8, 1] = 12;
            larAddSeq[8, 2] = 3;
            larAddSeq[8, 3] = 8;
            larAddSeq[8, 4] = 24;

            lCounterX = 1;

            for (lCounter = 1; lCounter <= 15; lCounter = lCounter + 2)
            {
                // Takes 33 minus the part, so 0 becomes 33 and 33 becomes 0.
                lNum1 = g_MaxCodeNum - arSerialPart[larAddSeq[lCounterX, 1] - 1] - 1;
                lNum2 = g_MaxCodeNum - arSerialPart[larAddSeq[lCounterX, 2] - 1] - 1;
                lNum3 = g_MaxCodeNum - arSerialPart[larAddSeq[lCounterX, 3] - 1] - 1;
                lNum4 = g_MaxCodeNum - arSerialPart[larAddSeq[lCounterX, 4] - 1] - 1;
                
                lNum1 = lNum1 * lNum3 % g_MaxCodeNum;
                lNum2 = lNum2 * lNum4 % g_MaxCodeNum;

                // The product, at most 33 * 33 = 1089, is written as two base-34 digits. For
                // example, 5 * 7 = 35 gives 1 then 1.
                larPart1[lCounter] = (lNum1 * lNum2) / g_MaxCodeNum;
                larPart1[lCounter + 1] = lNum1 * lNum2 - larPart1[lCounter] * g_MaxCodeNum;

                lCounterX = lCounterX + 1;
            }

            // Rounds 2-4 reassign only columns 1 and 2. Columns 3 and 4 keep their round-1 values
            // but are never read again. These entries index the previous round's 1-16 directly,
            // with no "- 1".
            larAddSeq[1, 1] = 7;
            larAddSeq[1, 2] = 11;
            larAddSeq[2, 1] = 9;
            larAddSeq[2, 2] = 14;
            larAddSeq[3, 1] = 16;
            larAddSeq[3, 2] = 1;
            larAddSeq[4, 1] = 5;
            larAddSeq[4, 2] = 4;
            larAddSeq[5, 1] = 3;
            larAddSeq[5, 2] = 8;
            larAddSeq[6, 1] = 6;
            larAddSeq[6, 2] = 12;
            larAddSeq[7, 1] = 13;
            larAddSeq[7, 2] = 2;
            larAddSeq[8, 1] = 10;
            larAddSeq[8, 2] = 7;

            lCounterX = 1;

            for (lCounter = 1; lCounter <= 15; lCounter = lCounter + 2)
            {
                lNum1 = g_MaxCodeNum - larPart1[larAddSeq[lCounterX, 1]] - 1;
                lNum2 = g_MaxCodeNum - larPart1[larAddSeq[lCounterX, 2]] - 1;
                larPart2[lCounter] = (lNum1 * lNum2) / g_MaxCodeNum;
                larPart2[lCounter + 1] = lNum1 * lNum2 - larPart2[lCounter] * g_MaxCodeNum;

                lCounterX = lCounterX + 1;
            }

            larAddSeq[1, 1] = 2;
            larAddSeq[1, 2] = 7;
            larAddSeq[2, 1] = 5;
            larAddSeq[2, 2] = 11;
            larAddSeq[3, 1] = 13;
            larAddSeq[3, 2] = 12;
            larAddSeq[4, 1] = 5;
            larAddSeq[4, 2] = 7;
            larAddSeq[5, 1] = 13;
            larAddSeq[5, 2] = 16;
            larAddSeq[6, 1] = 1;
            larAddSeq[6, 2] = 15;
            larAddSeq[7, 1] = 4;
            larAddSeq[7, 2] = 3;
            larAddSeq[8, 1] = 6;
            larAddSeq[8, 2] = 14;

            lCounterX = 1;

            for (lCounter = 1; lCounter <= 15; lCounter = lCounter + 2)
            {
                lNum1 = g_MaxCodeNum - larPart2[larAddSeq[lCounterX, 1]] - 1;
                lNum2 = g_MaxCodeNum - larPart2[larAddSeq[lCounterX, 2]] - 1;
                larPart3[lCounter] = (lNum1 * lNum2) / g_MaxCodeNum;
                larPart3[lCounter + 1] = lNum1 * lNum2 - larPart3[lCounter] * g_MaxCodeNum;

                lCounterX = lCounterX + 1;
            }

            larAddSeq[1, 1] = 6;
            larAddSeq[1, 2] = 14;
            larAddSeq[2, 1] = 10;
            larAddSeq[2, 2] = 1;
            larAddSeq[3, 1] = 12;
            larAddSeq[3, 2] = 15;
            larAddSeq[4, 1] = 3;
            larAddSeq[4, 2] = 9;
            larAddSeq[5, 1] = 16;
            larAddSeq[5, 2] = 13;
            larAddSeq[6, 1] = 2;
            larAddSeq[6, 2] = 5;
            larAddSeq[7, 1] = 4;
            larAddSeq[7, 2] = 1;
            larAddSeq[8, 1] = 7;
            larAddSeq[8, 2] = 16;

            lCounterX = 1;

            for (lCounter = 1; lCounter <= 15; lCounter = lCounter + 2)
            {
                lNum1 = g_MaxCodeNum - larPart3[larAddSeq[lCounterX, 1]] - 1;
                lNum2 = g_MaxCodeNum - larPart3[larAddSeq[lCounterX, 2]] - 1;
                larPart4[lCounter] = (lNum1 * lNum2) / g_MaxCodeNum;
                larPart4[lCounter + 1] = lNum1 * lNum2 - larPart4[lCounter] * g_MaxCodeNum;

                lCounterX = lCounterX + 1;
            }

            larAddSeq[1, 1] = 8;
            larAddSeq[1, 2] = 9;
            larAddSeq[2, 1] = 14;
            larAddSeq[2, 2] = 1;
            larAddSeq[3, 1] = 12;
            larAddSeq[3, 2] = 16;
            larAddSeq[4, 1] = 5;
            larAddSeq[4, 2] = 4;
            larAddSeq[5, 1] = 10;
            larAddSeq[5, 2] = 2;
            larAddSeq[6, 1] = 11;
            larAddSeq[6, 2] = 3;
            larAddSeq[7, 1] = 7;
            larAddSeq[7, 2] = 13;
            larAddSeq[8, 1] = 12;
            larAddSeq[8, 2] = 2;

            lCounterX = 1;

            for (lCounter = 1; lCounter <= 15; lCounter = lCounter + 2)
            {
                // Round 5 adds 2 and 20 instead of taking the complement.
                lNum1 = (larPart4[larAddSeq[lCounterX, 1]] + 2) % g_MaxCodeNum;
                lNum2 = (larPart4[larAddSeq[lCounterX, 2]] + 20) % g_MaxCodeNum;
                larPart5[lCounter] = (lNum1 * lNum2) / g_MaxCodeNum;
                larPart5[lCounter + 1] = lNum1 * lNum2 - larPart5[lCounter] * g_MaxCodeNum;

                lCounterX = lCounterX + 1;
            }

            List<int> result = new List<int>();
            // Only positions 1-16 are returned, forming the 16 parts of the unlock key.
            for (lCounter = 1; lCounter <= 16; lCounter++)
            {
                result.Add(larPart5[lCounter]);
            }
    
            return result;
        }

        /// <summary>
        /// This function verifies a program registration key by looking at the Registration Profile retrieved from the Windows NT registry entries by the client and
        /// validating the PRK against that of an Install ID automatically generated when the user first launches the application. Should the 2 PRKs correspond, the
        /// user may continue using the plugin. Otherwise they will be prompted (with reduced functionality) to establish a profile by presenting an Install ID to the
        /// license server via the AFMActivatorClient module.
        /// </summary>
        /// <param name="strInstallID">A valid Install ID key stored under the HKLM Registry Hive</param>
        /// <param name="strProgReg">A valid Program Registration Key stored under the HKLM Registry Hive.</param>
        /// <returns>Whether a regstration profile is valid.</returns>
        public static bool ValidateRegs(string strInstallID, string strProgReg)
        {
            int lCounter = 0;

            try
            {
                // Any format or check failure returns false, but an exception is rethrown wrapped,
                // unlike in IsValidSerialNum.
                if(String.IsNullOrEmpty(strInstallID))
                {
                    return false;
                }

                if(strInstallID.Length != (g_InstallIDLen + (g_InstallIDLen / 4)))
                {
                    return false;
                }

                // Only every fifth character (indices 4, 9, 14, 19, 24 and 29) must be '-'. Other
                // positions are not checked here.
                for(lCounter = 0; lCounter < (g_InstallIDLen + (g_InstallIDLen / 4)); lCounter++)
                {
                    if((lCounter + 1) % 5 == 0 && strInstallID.Substring(lCounter, 1) != "-")
                    {
                        return false;
                    }
                }

                // The first 17 characters are the serial, matching GenerateInstallID's
                // concatenation.
                string strSerial = strInstallID.Substring(0, (g_SerialNumLen + (g_SerialNumLen / 4)));

                if(String.IsNullOrEmpty(strProgReg))
                {
                    return false;
                }

                if(strProgReg.Length != (g_ProdCodeLen + (g_ProdCodeLen / 4) + 2))
                {
                    return false;
                }

                // Requires dashes at indices 4, 9, 14 and 19. Index 19 is the trailing dash that
                // CreateCodeString adds before the CRC.
                for(lCounter = 0; lCounter < (g_ProdCodeLen + (g_ProdCodeLen / 4) + 2) ; lCounter++)
                {
                    if( (lCounter + 1) % 5 == 0 && strProgReg.Substring(lCounter, 1) != "-")
                    {
                        return false;
                    }
                }

                if(!IsValidSerialNum(strSerial))
                {
                    return false;
                }

                // The CRC is the last two characters, starting at index 20.
                string strCRC = strProgReg.Substring((g_ProdCodeLen + (g_ProdCodeLen / 4)), 2);

                // strCRC is compared as given, so a lower-case CRC fails even though the parts are
                // upper-cased.
                if(GenerateCRC(SplitCodeIntoParts(strProgReg)) != strCRC)
                {
                    return false;
                }

                // The key is regenerated in full and compared with case-sensitive ordinal
                // equality, so strProgReg must match exactly, dashes and case included.
                string strRegKey = GenerateUnlockKey(strInstallID);

                if(strProgReg != strRegKey)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("ValidateRegs: Error occurred while validating the registration details", ex);
            }
        }

        /// <summary>
        /// cs.Close() writes the final padded block, so it must run before ms.ToArray(). ToArray
        /// still works on the closed stream.
        /// </summary>
        static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            TripleDES alg = TripleDES.Create();
            alg.Key = Key;
            alg.IV = IV;

            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            cs.Close();
            return ms.ToArray();
        }

        public static string Encrypt(string clearText, string Password)
        {
            // Null or empty text returns "" without encrypting. Decrypt maps "" back to "".
            if(String.IsNullOrEmpty(clearText))
            {
                return "";
            }
            
            // UTF-16 little-endian; Decrypt must use the same encoding.
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText); 
            byte[] tdesSalt = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            // The 16-byte key is taken before the 8-byte IV from the same derivation. Decrypt must
            // keep that order and the same salt, or it derives a different key.
            PasswordDeriveBytes cryptoKey = new PasswordDeriveBytes(Password, tdesSalt);
            return Convert.ToBase64String(Encrypt(clearBytes, cryptoKey.GetBytes(g_ProdCodeLen), cryptoKey.GetBytes(8))); 
        }

        /// <summary>
        /// Uses the same stream order as Encrypt. With a wrong key, the padding check typically
        /// fails on cs.Close() with a CryptographicException.
        /// </summary>
        static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            TripleDES alg = TripleDES.Create();
            alg.Key = Key;
            alg.IV = IV;

            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            return ms.ToArray();
        }

        public static string Decrypt(string cipherText, string Password)
        {
            if(String.IsNullOrEmpty(cipherText))
            {
                return "";
            }

            // Throws FormatException for text that is not Base64.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            byte[] tdesSalt = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            PasswordDeriveBytes cryptoKey = new PasswordDeriveBytes(Password, tdesSalt);
            byte[] clearBytes = Decrypt(cipherBytes, cryptoKey.GetBytes(g_ProdCodeLen), cryptoKey.GetBytes(8));
            return Encoding.Unicode.GetString(clearBytes);
        }
    }
}
