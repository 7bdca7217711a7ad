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

                    bool myanz1001 = false;
                    bool myanz0901 = false;
                    bool myanz0801 = false;
                    bool myobNZ7 = false;

                    bool myaus1001 = false;
                    bool myaus0901 = false;
                    foreach (string s in drivers)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            if (s.ToLower() == "myoau1001")
                            {
                                myau1001 = true;
                            }
                            else if (s.ToLower() == "myoau0901")
                            {
                                myau0901 = true;
                            }
                            else if (s.ToLower() == "myoau0801")
                            {
                                myau0801 = true;
                            }
                            else if (s.ToLower() == "myob_odbc_au7")
                            {
                                myobAU7 = true;
                            }
                            else if (s.ToLower() == "myob_odbc")
                            {
                                myobGenericDriver = true;
                            }
                            else if (s.ToLower() == "myonz1001")
                            {
                                myanz1001 = true;
                            }
                            else if (s.ToLower() == "myonz0901")
                            {
                                myanz0901 = true;
                            }
                            else if (s.ToLower() == "myonz0801")
                            {
                                myanz0801 = true;
                            }
                            else if (s.ToLower() == "myob_odbc_nz7")
                            {
                                myobNZ7 = true;
                            }
                            else if (s.ToLower() == "myous1001")
                            {
                                myaus1001 = true;
                            }
                            else if (s.ToLower() == "myous0901")
                            {
                                myaus0901 = true;
                            }
                        }
                    }
                    if (myanz1001)
                    {
                        return "MYONZ1001";
                    }
                    else if (myanz0901)
                    {
                        return "MYONZ0901";
                    }
                    else if (myanz0801)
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
                    else if (myaus1001)
                    {
                        return "MYOUS1001";
                    }
                    else if (myaus0901)
                    {
                        return "MYOUS0901";
                    }
                }
                return "";
            }
            catch
            {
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
