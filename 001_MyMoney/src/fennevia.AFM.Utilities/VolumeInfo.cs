using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace fennevia.AFM.Utilities
{
	public class VolumeInfo
	{
		private const short g_MaxCodeNum = 34;

		/// <summary>
		/// The 15-slot array built in GetSerialNumArray leaves index 0 unused, so its 14 usable
		/// slots match this length.
		/// </summary>
		private const short g_SerialNumLen = 14;

		private const short g_ProdCodeLen = 16;

		private const short g_InstallIDLen = 26;

		/// <summary>
		/// The ANSI entry point with VBByRefStr marshalling lets the API write into the caller's
		/// preallocated strings, so each size argument must match the length of its space-filled
		/// buffer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetVolumeInformationA", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public extern static int GetVolumeInformation([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpRootPathName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpVolumeNameBuffer, int nVolumeNameSize, ref int lpVolumeSerialNumber, ref int lpMaximumComponentLength, ref int lpFileSystemFlags, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpFileSystemNameBuffer, int nFileSystemNameSize);
		/// <summary>
		/// Returns false with an empty code if the serial is not in the nine-character "HHHH-LLLL"
		/// form or if any step throws, including the OverflowException GetHiWord can raise.
		/// </summary>
		public bool GetVolumeIDCode(ref string strVolumeIDCode)
		{
			bool result;
			try
			{
				string strVolumeName = "";
				string strSerialNo = "";
				string strRootPathName = "C:\\";
				this.VBGetVolumeInformation(ref strRootPathName, ref strVolumeName, ref strSerialNo);
				// If the API call failed, strSerialNo is still "" and the method stops here.
				if (Strings.Len(strSerialNo) != 9)
				{
					strVolumeIDCode = "";
					result = false;
					return result;
				}
				checked
				{
					int start = 1;
					int length = Strings.Len(strSerialNo);
					for (int i = start; i <= length; i++)
					{
						// Position 5 is the dash, which is kept as is.
						if (i != 5)
						{
							string strChar = Strings.Mid(strSerialNo, i, 1);
							int code = this.FromCodeChar(ref strChar);
							// Adding 15 to a hex digit (0 to 15) gives 15 to 30, so ToCodeChar
							// never clamps here and always returns a letter; for example '1'
							// becomes 16, which is 'G', and 'A' becomes 25, which is 'R'.
							code += 15;
							StringType.MidStmtStr(ref strSerialNo, i, 1, this.ToCodeChar(ref code));
						}
					}
					// Positions 3, 8 and 13 are never overwritten and stay as dashes, giving the
					// layout XX-XXXX-XXXX-XX. Serial character 9 is used three times, characters 2
					// and 7 twice each, and the dash at 5 not at all.
					strVolumeIDCode = new string('-', 15);
					StringType.MidStmtStr(ref strVolumeIDCode, 1, 1, Strings.Mid(strSerialNo, 9, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 2, 1, Strings.Mid(strSerialNo, 4, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 4, 1, Strings.Mid(strSerialNo, 2, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 5, 1, Strings.Mid(strSerialNo, 1, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 6, 1, Strings.Mid(strSerialNo, 7, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 7, 1, Strings.Mid(strSerialNo, 8, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 9, 1, Strings.Mid(strSerialNo, 3, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 10, 1, Strings.Mid(strSerialNo, 6, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 11, 1, Strings.Mid(strSerialNo, 9, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 12, 1, Strings.Mid(strSerialNo, 2, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 14, 1, Strings.Mid(strSerialNo, 7, 1));
					StringType.MidStmtStr(ref strVolumeIDCode, 15, 1, Strings.Mid(strSerialNo, 9, 1));
					result = true;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				strVolumeIDCode = "";
				result = false;
				ProjectData.ClearProjectError();
			}
			return result;
		}
		public void VBGetVolumeInformation(ref string RootPathName, ref string VolumeName, ref string VolumeSerialNo)
		{
			// Fills the buffer with 100 spaces so the API has room to write the label. If the call
			// fails, the label stays as these spaces and VolumeSerialNo is left unchanged.
			VolumeName = Strings.Space(100);
			checked
			{
				int volumeNameSize = Strings.Len(VolumeName);
				string fileSystemName = Strings.Space(32);
				int fileSystemNameSize = Strings.Len(fileSystemName);
				int serialNumber = 0;
				int maxComponentLength = 0;
				int fileSystemFlags = 0;
				int apiResult = GetVolumeInformation(ref RootPathName, ref VolumeName, volumeNameSize, ref serialNumber, ref maxComponentLength, ref fileSystemFlags, ref fileSystemName, fileSystemNameSize);
				if (apiResult == 0)
				{
					return;
				}
				// The API ends the label with a NUL, so everything from the first NUL onward is
				// cut off.
				short nullPos = (short)Strings.InStr(VolumeName, "\0", CompareMethod.Binary);
				if (nullPos != 0)
				{
					VolumeName = Strings.Left(VolumeName, (int)(nullPos - 1));
				}
				if (Strings.Len(Strings.Trim(VolumeName)) == 0)
				{
					VolumeName = "(no label)";
				}
				// Masking with 65535 turns the signed shorts back into 0 to 65535 so that Hex
				// prints at most four digits, which are then left-padded with zeros to exactly
				// four.
				int hiWord = (int)(this.GetHiWord(ref serialNumber) & 65535);
				int loWord = (int)(this.GetLoWord(ref serialNumber) & 65535);
				string hiText = Conversion.Hex(hiWord);
				string loText = Conversion.Hex(loWord);
				hiText = new string('0', 4 - Strings.Len(hiText)) + hiText;
				loText = new string('0', 4 - Strings.Len(loText)) + loText;
				VolumeSerialNo = hiText + "-" + loText;
			}
		}
		/// <summary>
		/// Divides by 65535 and subtracts one when the sign bit is set; for example, dw = 131072
		/// gives 2. Under checked arithmetic, the largest positive values give 32768, and the cast
		/// to short throws.
		/// </summary>
		public short GetHiWord(ref int dw)
		{
			short result;
			checked
			{
				if ((dw & -2147483648) != 0)
				{
					result = (short)(dw / 65535 - 1);
				}
				else
				{
					result = (short)(dw / 65535);
				}
				return result;
			}
		}
		/// <summary>
		/// When bit 15 is set, the result is a negative short built from the low 15 bits. For
		/// example, a low word of 0x8001 gives -32767, which the caller masks back to 0x8001.
		/// </summary>
		public short GetLoWord(ref int dw)
		{
			short result;
			checked
			{
				if ((dw & 32768) != 0)
				{
					result = (short)(-32768 | (dw & 32767));
				}
				else
				{
					result = (short)(dw & 65535);
				}
				return result;
			}
		}
		/// <summary>
		/// Takes lNum by reference and clamps it in place to 0..34, so callers that pass an array
		/// element see it changed. Values 0 to 9 become digits. Larger values count from 'A' (65),
		/// with the code moved up once at 'I' (73) and again at 'O' (79) so that neither letter is
		/// produced.
		/// </summary>
		private string ToCodeChar(ref int lNum)
		{
			checked
			{
				string result;
				if (lNum < 0)
				{
					lNum = 0;
				}
				if (lNum < 10)
				{
					result = Conversions.ToString(lNum);
				}
				else
				{
					if (lNum > 34)
					{
						lNum = 34;
					}
					int charCode = 65 + lNum - 10;
					if (charCode >= 73)
					{
						charCode++;
					}
					if (charCode >= 79)
					{
						charCode++;
					}
					result = Conversions.ToString(Strings.Chr(charCode));
				}
				return result;
			}
		}
		private int FromCodeChar(ref string strChar)
		{
			checked
			{
				int offset;
				int result;
				if (Operators.CompareString(strChar, "0", false) >= 0 & Operators.CompareString(strChar, "9", false) <= 0)
				{
					result = Conversions.ToInteger(strChar);
				}
				else
				{
					offset = 0;
					if (Operators.CompareString(strChar, "I", false) > 0)
					{
						offset = 1;
					}
					if (Operators.CompareString(strChar, "O", false) > 0)
					{
						offset++;
					}
					result = Strings.Asc(strChar) - 65 + 10 - offset;
				}
				return result;
			}
		}
		/// <summary>
		/// Starts at index 1, leaving slot 0 unused, and appends a dash after every fourth
		/// character. An array whose upper bound is divisible by 4 therefore ends with a dash.
		/// </summary>
		private void CreateCodeString(ref int[] arCodePart, ref string strCode)
		{
			strCode = "";
			checked
			{
				int upper = Information.UBound(arCodePart, 1);
				for (int i = 1; i <= upper; i++)
				{
					strCode += this.ToCodeChar(ref arCodePart[i]);
					if (i % 4 == 0)
					{
						strCode += "-";
					}
				}
			}
		}
		/// <summary>
		/// Uppercases the text, then fills slots 1 onward with one value per non-dash character.
		/// More than 14 such characters run past the 15-element array and throw.
		/// </summary>
		private void GetSerialNumArray(ref string strSerialNum, ref int[] arCodePart)
		{
			strSerialNum = Strings.UCase(strSerialNum);
			arCodePart = new int[15];
			checked
			{
				int partIndex = 1;
				int length = Strings.Len(strSerialNum);
				for (int i = 1; i <= length; i++)
				{
					string strChar = Strings.Mid(strSerialNum, i, 1);
					if (Operators.CompareString(strChar, "-", false) != 0)
					{
						if (Operators.CompareString(strChar, "0", false) >= 0 & Operators.CompareString(strChar, "9", false) <= 0)
						{
							arCodePart[partIndex] = Conversions.ToInteger(strChar);
						}
						else
						{
							int offset = 0;
							if (Operators.CompareString(strChar, "I", false) > 0)
							{
								offset = 1;
							}
							if (Operators.CompareString(strChar, "O", false) > 0)
							{
								offset++;
							}
							arCodePart[partIndex] = Strings.Asc(strChar) - 65 + 10 - offset;
						}
						partIndex++;
					}
				}
			}
		}
		/// <summary>
		/// Fills a 27-element array from slot 1, skipping dashes, and never reads the last three
		/// characters of strCode.
		/// </summary>
		private void SplitInstallIDIntoParts(ref string strCode, ref int[] arCodePart)
		{
			strCode = Strings.UCase(strCode);
			arCodePart = new int[27];
			checked
			{
				int partIndex = 1;
				// With fewer than three characters, length is zero or negative, so the loop does
				// not run and every slot stays 0.
				int length = Strings.Len(strCode) - 3;
				for (int i = 1; i <= length; i++)
				{
					string strChar = Strings.Mid(strCode, i, 1);
					if (Operators.CompareString(strChar, "-", false) != 0)
					{
						if (Operators.CompareString(strChar, "0", false) >= 0 & Operators.CompareString(strChar, "9", false) <= 0)
						{
							arCodePart[partIndex] = Conversions.ToInteger(strChar);
						}
						else
						{
							int offset = 0;
							if (Operators.CompareString(strChar, "I", false) > 0)
							{
								offset = 1;
							}
							if (Operators.CompareString(strChar, "O", false) > 0)
							{
								offset++;
							}
							arCodePart[partIndex] = Strings.Asc(strChar) - 65 + 10 - offset;
						}
						partIndex++;
					}
				}
			}
		}
		/// <summary>
		/// Works the same way as SplitInstallIDIntoParts but with 17 slots, so at most 16 non-dash
		/// characters fit before the index goes out of range.
		/// </summary>
		private void SplitCodeIntoParts(ref string strCode, ref int[] arCodePart)
		{
			strCode = Strings.UCase(strCode);
			arCodePart = new int[17];
			checked
			{
				int partIndex = 1;
				int length = Strings.Len(strCode) - 3;
				for (int i = 1; i <= length; i++)
				{
					string strChar = Strings.Mid(strCode, i, 1);
					if (Operators.CompareString(strChar, "-", false) != 0)
					{
						if (Operators.CompareString(strChar, "0", false) >= 0 & Operators.CompareString(strChar, "9", false) <= 0)
						{
							arCodePart[partIndex] = Conversions.ToInteger(strChar);
						}
						else
						{
							int offset = 0;
							if (Operators.CompareString(strChar, "I", false) > 0)
							{
								offset = 1;
							}
							if (Operators.CompareString(strChar, "O", false) > 0)
							{
								offset++;
							}
							arCodePart[partIndex] = Strings.Asc(strChar) - 65 + 10 - offset;
						}
						partIndex++;
					}
				}
			}
		}
	}
}
