/*
 * Picks an installed ODBC driver name from the Windows registry. GetBestDriver lists the subkey
 * names under SOFTWARE\ODBC\ODBCINST.INI in the local machine hive, sets one flag for each name it
 * recognises, and returns the highest-ranked name whose flag is set. It returns an empty string
 * when the key is missing, the names cannot be read, no name matches, or any other exception
 * occurs.
 */
using System;
using Microsoft.Win32;

namespace fennevia.AFM.Myob
{
    public class MyobDriverHelper
    {
        public static string GetBestDriver()
        {
            RegistryKey myreg = null;
            try
            {
                // This overload opens the key read-only; the inner finally closes it as soon as
                // the names are read, and the outer finally closes it again.
                myreg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ODBC\\ODBCINST.INI");
                if (myreg != null)
                {
                    String[] drivers = null;
                    try
                    {
                        drivers = myreg.GetSubKeyNames();
                    }
                    catch
                    {
                        // If the subkey names cannot be listed, the empty result is returned at
                        // once, and both finally blocks still run.
                        return "";
                    }
                    finally
                    {
                        myreg.Close();
                    }
                    
                    bool mya2011 = false;
                    bool myau1001 = false;
                    bool myau0901 = false;
                    bool myau0801 = false;
                    bool myobAU7 = false;
                    bool myobGenericDriver = false;

                    bool mynz1001 = false;
                    bool mynz0901 = false;
                    bool mynz0801 = false;
                    bool myobNZ7 = false;

                    bool myus1001 = false;
                    bool myus0901 = false;
                    foreach (string driverName in drivers)
                    {
                        if (!string.IsNullOrEmpty(driverName))
                        {
                            // Names are compared lower-cased, so registry keys match whatever
                            // their case; each recognised name sets exactly one flag, and
                            // unrecognised names are ignored.
                            if (driverName.ToLower() == "myoau1001")
                            {
                                myau1001 = true;
                            }
                            else if (driverName.ToLower() == "myoau0901")
                            {
                                myau0901 = true;
                            }
                            else if (driverName.ToLower() == "myoau0801")
                            {
                                myau0801 = true;
                            }
                            else if (driverName.ToLower() == "myob_odbc_au7")
                            {
                                myobAU7 = true;
                            }
                            else if (driverName.ToLower() == "myob_odbc")
                            {
                                myobGenericDriver = true;
                            }
                            else if (driverName.ToLower() == "myonz1001")
                            {
                                mynz1001 = true;
                            }
                            else if (driverName.ToLower() == "myonz0901")
                            {
                                mynz0901 = true;
                            }
                            else if (driverName.ToLower() == "myonz0801")
                            {
                                mynz0801 = true;
                            }
                            else if (driverName.ToLower() == "myob_odbc_nz7")
                            {
                                myobNZ7 = true;
                            }
                            else if (driverName.ToLower() == "myous1001")
                            {
                                myus1001 = true;
                            }
                            else if (driverName.ToLower() == "myous0901")
                            {
                                myus0901 = true;
                            }
                        }
                    }
                    // The first flag set in this chain wins: the NZ names from 1001 down to the
                    // NZ7 name, then the AU names in the same order, then the generic name, then
                    // the US names, so with both MYONZ0901 and MYOAU1001 installed the result is
                    // MYONZ0901.
                    if (mynz1001)
                    {
                        return "MYONZ1001";
                    }
                    else if (mynz0901)
                    {
                        return "MYONZ0901";
                    }
                    else if (mynz0801)
                    {
                        return "MYONZ0801";
                    }
                    else if (myobNZ7)
                    {
                        return "MYOB_ODBC_NZ7";
                    }
                    else if (mya2011)
                    {
                        return "MYOB_AccountRight_2011";
                    }
                    else if (myau1001)
                    {
                        return "MYOAU1001";
                    }
                    else if (myau0901)
                    {
                        return "MYOAU0901";
                    }
                    else if (myau0801)
                    {
                        return "MYOAU0801";
                    }
                    else if (myobAU7)
                    {
                        return "MYOB_ODBC_AU7";
                    }
                    else if (myobGenericDriver)
                    {
                        return "MYOB_ODBC";
                    }
                    else if (myus1001)
                    {
                        return "MYOUS1001";
                    }
                    else if (myus0901)
                    {
                        return "MYOUS0901";
                    }
                }
                // Reached when the key is missing or none of the recognised driver names is
                // installed.
                return "";
            }
            catch
            {
                // Any other failure also yields an empty result rather than an exception.
                return "";
            }
            finally
            {
                if (myreg != null)
                {
                    myreg.Close();
                }
            }
        }
    }
}
