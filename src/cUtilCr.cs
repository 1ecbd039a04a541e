using System;
using System.Security.Cryptography;
using System.Text;

namespace _UtilCr
{
    /// <summary>
    /// Desencriptación de las cadenas de conexión guardadas en el web.config o en el registro.
    /// El valor guardado es Base64 de un IV de 16 bytes seguido del texto cifrado con AES-256-CBC
    /// y relleno PKCS#7; la clave es el SHA-256 de los bytes UTF-8 de la clave en texto.
    /// </summary>
    public class cUtilCr
    {
        /// <summary>
        /// Desencripta Cadena con la clave Clave
        /// </summary>
        /// <param name="Cadena">Valor encriptado, en Base64</param>
        /// <param name="Clave">Clave en texto</param>
        /// <param name="Mensaje">Si se produce algún error, el motivo; si no, queda como estaba</param>
        /// <returns>Texto desencriptado, o vacío si se produce algún error</returns>
        public static string FastDecrypt(string Cadena, string Clave, ref string Mensaje)
        {
            try
            {
                byte[] Datos = Convert.FromBase64String(Cadena.Trim());
                if (Datos.Length <= 16)
                    throw new CryptographicException("La cadena encriptada es demasiado corta");
                using (Aes Algoritmo = Aes.Create())
                using (SHA256 Hash = SHA256.Create())
                {
                    Algoritmo.Mode = CipherMode.CBC;
                    Algoritmo.Padding = PaddingMode.PKCS7;
                    Algoritmo.Key = Hash.ComputeHash(Encoding.UTF8.GetBytes(Clave));
                    byte[] IV = new byte[16];
                    Array.Copy(Datos, IV, 16);
                    Algoritmo.IV = IV;
                    using (ICryptoTransform Desencriptador = Algoritmo.CreateDecryptor())
                    {
                        byte[] Plano = Desencriptador.TransformFinalBlock(Datos, 16, Datos.Length - 16);
                        return Encoding.UTF8.GetString(Plano);
                    }
                }
            }
            catch (Exception Err)
            {
                Mensaje = Err.Message;
                return String.Empty;
            }
        }
    }
}
