/*
 * Collects identifying strings about the host machine and a SQL Server connection, plus a helper
 * that quotes a value in brackets. It reads the current database name, the MAC of the first
 * IP-enabled adapter, a volume's serial number and size, and the computer name. Volume and name
 * data come from two kernel32 imports, and the MAC comes from WMI. The helpers share no state and
 * need no call order.
 */
using Microsoft.Win32;
using System;
using System.Text;
using System.Management;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.IO;

namespace _UtilMiravia
{
    public class cRequestInfo
    {      
        [DllImport("kernel32.dll")]
        private static extern long GetVolumeInformation(string PathName, StringBuilder VolumeNameBuffer, UInt32 VolumeNameSize, ref UInt32 VolumeSerialNumber, ref UInt32 MaximumComponentLength, ref UInt32 FileSystemFlags, StringBuilder FileSystemNameBuffer, uint FileSystemNameSize);
        [DllImport("kernel32.dll")]
        private static extern bool GetComputerName(StringBuilder lpBuffer, ref uint nSize);

        private string pGen(string param, string Clave)
        {
            // Null becomes "[]"; otherwise inner brackets are doubled before wrapping, so "a]b"
            // yields "[a]]b]".
            if (param == null) return "[]";
            return "[" + param.Replace("[", "[[").Replace("]", "]]") + "]";
        }

        private string GetDataBaseName(SqlConnection Conexion) 
        {
            DataTable dt = new DataTable();
            SqlDataAdapter da = new SqlDataAdapter();
            // Fill opens a closed connection and closes it again, and the first cell of the single
            // row holds the name.
            da.SelectCommand = new SqlCommand("SELECT DB_name();", Conexion);
            da.Fill(dt);
            da.Dispose();
            return dt.Rows[0][0].ToString();
        }

        private string GetMAC()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            string MACAddress = String.Empty;
            foreach (ManagementObject mo in moc)
            {
                if (MACAddress == String.Empty)  // only return MAC Address from first card  
                    if ((bool)mo["IPEnabled"] == true) MACAddress = mo["MacAddress"].ToString();
                mo.Dispose();
            }
            moc.Dispose();
            mc.Dispose();
            // Colons are stripped, so the result is bare hex digits; with no IP-enabled adapter it
            // stays empty.
            MACAddress = MACAddress.Replace(":", "");
            return MACAddress;
        }

        private string GetVolumeSerial(string strDriveLetter)
        {
            UInt32 serNum = 0;
            UInt32 maxCompLen = 0;
            StringBuilder VolLabel = new StringBuilder(256); // Label
            UInt32 VolFlags = 0;
            StringBuilder FSName = new StringBuilder(256); // File System Name
            // A drive letter such as "C" becomes the root path "C:\" that the API expects.
            strDriveLetter += ":\\";
	        GetVolumeInformation(strDriveLetter, VolLabel, (UInt32)VolLabel.Capacity, ref serNum, ref maxCompLen, ref VolFlags, FSName,(UInt32)FSName.Capacity);
            // The serial is returned as an unsigned decimal string and stays 0 if the call does
            // not fill it.
            return Convert.ToString(serNum) ;
        }

        private string GetVolumeCapacity(string strDriveLetter)
        {
            UInt32 serNum = 0;
            UInt32 maxCompLen = 0;
            StringBuilder VolLabel = new StringBuilder(256); // Label
            UInt32 VolFlags = 0;
            StringBuilder FSName = new StringBuilder(256); // File System Name
            strDriveLetter += ":\\";
            GetVolumeInformation(strDriveLetter, VolLabel, (UInt32)VolLabel.Capacity, ref serNum, ref maxCompLen, ref VolFlags, FSName, (UInt32)FSName.Capacity);
            // The size comes from DriveInfo on the same root path, in bytes.
            return new DriveInfo(strDriveLetter).TotalSize.ToString();
        }

        private string GetCompName()
        {
            StringBuilder sCompNom = new StringBuilder
            (256);
            // The API reads the 256-character capacity through the size reference, and the name is
            // trimmed before return.
            uint v = (uint)sCompNom.Capacity;
            GetComputerName(sCompNom, ref v);
            return Convert.ToString(sCompNom).Trim();
        }
    }
}
