using System;
using System.Collections.Specialized;
using Microsoft.Win32;
using _UtilCr;

namespace _UtilMiravia
{
    /// <summary>
    /// Parámetros encontrados en el WebConfig
    /// </summary>
    public class cUtilMiravia
    {
        /// <summary>
        /// Nombre del parámetro que indica el modo de preautentificación 
        /// </summary>
        public const string AppSetting_ModoPreautentificacion = "modopreautentificacion";
        /// <summary>
        /// Valor que se ha de tener el parámetro modo de ottencion de la cadena de conexión basedatos
        /// </summary>
        public const string Value_Preautentificacion_BaseDatos = "basedatos";
        /// <summary>
        /// Valor que se ha de tener el parámetro modo de ottencion de la cadena de conexión del webconfig
        /// </summary>
        public const string Value_Preautentificacion_webconfig = "webconfig";

        /// <summary>
        /// Nombre del parámetro que indica donde se encuentra la cadena de conexión en el webconfig
        /// </summary>
        public const string AppSetting_PreautentificationCadenaConex = "preautentificationcadenaconex";


        public const string AppSetting_config_info_type = "config_info_type";
        public const string DefValue_config_info_type_Plan = "plan";
        public const string DefValue_config_info_type_NET = ".net";
        
        public const string AppSetting_tipobd = "tipobd";
        public const string DefValue_tipobd_sqlserver = "sqlserver";
        public const string DefValue_tipobd_oracle = "oracle";
        public const string DefValue_tipobd_postgresql = "postgresql";
        public const string DefValue_tipobd_access = "access";
        public const string DefValue_tipobd_excel = "excel";
        public const string AppSetting_tipoconnex = "tipoconn";
        public const string DefValue_tipoconnex_sqlserver = "sqlserver";
        public const string DefValue_tipoconnex_oracle = "oracle";
        public const string DefValue_tipoconnex_odbc = "odbc";
        /// <summary>
        /// Nombre del valor de Configuración de la raíz de la clave de registro donde se encuentra la cadena de conexión.
        /// Si se omite se usa del valor por defecto DefValue_config_info_rootkey.
        /// Solo se utiliza cuando ModoPreautentificacion es distinto de Value_Preautentificacion_webconfig
        /// </summary>
        public const string AppSetting_config_info_rootkey = "config_info_rootkey";
        /// <summary>
        /// Valor por défecto de la raíz de la clave de registros 
        /// donde se encuentra la cadena de conexión, si no se indica valor utiliza este valor 
        /// </summary>
        public const string DefValue_config_info_rootkey = "SOFTWARE\\Solsaro\\Bases De Datos";
        /// <summary>
        /// Nombre de la cadena de conexión.
        /// Si se omite se usa del valor por defecto DefValue_config_info_name
        /// Solo se utiliza cuando ModoPreautentificacion es distinto de Value_Preautentificacion_webconfig
        /// </summary>
        public const string AppSetting_config_info_name = "config_info_name";
        public const string DefValue_config_info_name = "MIRAVIA";

        public const string AppSetting_ModoEncriptacion = "modoencriptacion";
        public const string DefValue_ModoEncriptacion = "defkey";

        /// <summary>
        /// Strips an optional leading [key=value;...] block and returns the rest of the string,
        /// trimmed. For example, [tipobd=oracle;tipoconn=odbc]User Id=x returns User Id=x and sets
        /// TipoBD to oracle and TipoConex to odbc. Keys missing from the block, or left empty, keep
        /// the caller's values. CadenaConex must not be null.
        /// </summary>
        public static string Extraer_TipoConexYTipoBd(string CadenaConex, ref string TipoConex, ref string TipoBD, ref string TipoCadena)
        {
            CadenaConex = CadenaConex.Trim();
            if (!CadenaConex.StartsWith("["))
                return CadenaConex;
            // A string that starts with [ but has no ] is returned unchanged.
            int Indx = CadenaConex.IndexOf("]");
            if (Indx < 0)
                return CadenaConex;

            // The whole block is lowercased, so values read from it are lowercase as well.
            string Parametros = CadenaConex.Substring(1, Indx - 1).ToLower().Trim();
            CadenaConex = CadenaConex.Substring(Indx + 1, CadenaConex.Length - Indx - 1).Trim();
            if (String.IsNullOrEmpty(Parametros))
                return CadenaConex;

            cUtilConexionString Param = new cUtilConexionString(Parametros);
            string TipoBDX = Param.GetParametro(cUtilMiravia.AppSetting_tipobd).ToLower().Trim();
            if (!String.IsNullOrEmpty(TipoBDX))
                TipoBD = TipoBDX;
            string TipoConexX = Param.GetParametro(cUtilMiravia.AppSetting_tipoconnex).ToLower().Trim();
            if (!String.IsNullOrEmpty(TipoConexX))
                TipoConex = TipoConexX;
            // A config_info_type given here is taken as is. Any value other than plan skips the
            // conversion that callers apply afterwards.
            string TipoCadenaX = Param.GetParametro(cUtilMiravia.AppSetting_config_info_type).ToLower().Trim();
            if (!String.IsNullOrEmpty(TipoCadenaX))
                TipoCadena = TipoCadenaX;

            return CadenaConex;
        }

        /// <summary>
        /// Obtiene la cadena de conexión
        /// </summary>
        /// <param name="aAppSettings">WebConfig(AppSetting)</param>
        /// <param name="aKey">Clave del la cadena de conexión (Si se omite en el WebConfig se usa DefValue_config_info_name </param>
        /// <param name="aKeyRoot">Clave raíz de la clave de regisros y cadena de conexión 
        ///                       (Si se omite en el WebConfig se usa DefValue_config_info_rootkey </param>
        /// <param name="OmitCryp">Indica si se ha de omitir la encriptación</param>
        /// <param name="Mensaje">Si se produce algún error y se omite no desencriptar, devolvera "Error: No se encuentra la Cadena de conexión a la base de datos"</param>
        /// <returns></returns>
        public static string ConexionInicialALaBaseDeDatos(
            NameValueCollection aAppSettings,
            string aKey,
            string aKeyRoot,
            bool OmitCryp,
            ref string Mensaje)
        {
            return ConexionInicialALaBaseDeDatos(aAppSettings, aKey, aKeyRoot, OmitCryp, ref Mensaje, String.Empty);
        }
        /// <summary>
        /// Obtiene la cadena de conexión
        /// </summary>
        /// <param name="aAppSettings">WebConfig(AppSetting)</param>
        /// <param name="aKey">Clave del la cadena de conexión (Si se omite en el WebConfig se usa DefValue_config_info_name </param>
        /// <param name="aKeyRoot">Clave raíz de la clave de regisros y cadena de conexión 
        ///                       (Si se omite en el WebConfig se usa DefValue_config_info_rootkey </param>
        /// <param name="OmitCryp">Indica si se ha de omitir la encriptación</param>
        /// <param name="Mensaje">Si se produce algún error y se omite no desencriptar, devolvera "Error: No se encuentra la Cadena de conexión a la base de datos"</param>
        /// <param name="aCadenaConexKey">Clave donde se encuentra la cadena de conexión en el web.config</param>
        /// <returns></returns>
        public static string ConexionInicialALaBaseDeDatos(
            NameValueCollection aAppSettings,
            string aKey,
            string aKeyRoot,
            bool OmitCryp,
            ref string Mensaje,
            string aCadenaConexKey)
        {    
            // The plusInfo methods never return null, so this check only guards a changed
            // implementation.
            cCadenaConexInfo Info =  ConexionInicialALaBaseDeDatos_plusInfo(aAppSettings, aKey, aKeyRoot, OmitCryp, ref Mensaje, aCadenaConexKey);
            if (Info == null)
                return String.Empty;
            return Info.cadenaconex;
        }

        public static cCadenaConexInfo ConexionInicialALaBaseDeDatos_plusInfo(
            NameValueCollection aAppSettings,
            string aKey,
            string aKeyRoot,
            bool OmitCryp,
            ref string Mensaje)
        {
            return ConexionInicialALaBaseDeDatos_plusInfo(aAppSettings, aKey, aKeyRoot, OmitCryp, ref Mensaje, String.Empty);
        }
        /// <summary>
        /// Picks the webconfig source or the registry source based on modopreautentificacion. Any
        /// value other than webconfig, after trimming and lowercasing, selects the registry. The
        /// setting must be present, because a missing key returns null and ToLower would throw
        /// here.
        /// </summary>
        public static cCadenaConexInfo ConexionInicialALaBaseDeDatos_plusInfo(
            NameValueCollection aAppSettings,
            string aKey,
            string aKeyRoot,
            bool OmitCryp,
            ref string Mensaje,
            string aCadenaConexKey)
        {
            cCadenaConexInfo Ret = null;
            if (aAppSettings.Get(cUtilMiravia.AppSetting_ModoPreautentificacion).ToLower().Trim() == cUtilMiravia.Value_Preautentificacion_webconfig)
                Ret = ConexionInicialALaBaseDeDatos_X_WebConfig_plusInfo(aAppSettings, OmitCryp, ref Mensaje, aCadenaConexKey);
            else
                Ret = ConexionInicialALaBaseDeDatos_X_CalveDeRegistro_plusInfo(aAppSettings, aKey, aKeyRoot, OmitCryp, ref Mensaje);
            // Callers always receive an instance. On failure cadenaconex is empty and Mensaje
            // holds the reason.
            if (Ret == null)
                return new cCadenaConexInfo();
            return Ret;
            
        }

        /// <summary>
        /// Obtiene cadena de conexión del valor que se coloque en el web.config bajo la clave cUtilMiravia.AppSetting_PreautentificationCadenaConex
        /// </summary>
        /// <param name="aAppSettings"></param>
        /// <param name="OmitCryp"></param>
        /// <param name="Mensaje"></param>
        /// <param name="aCadenaConexKey">Clave donde se encuentra la cadena de conexión en el web.config.(Si no se indica se usa la 
        /// clave standard cUtilMiravia.AppSetting_PreautentificationCadenaConex)</param>
        /// <returns></returns>
        public static string ConexionInicialALaBaseDeDatos_X_WebConfig(
            NameValueCollection aAppSettings,
            bool OmitCryp,
            ref string Mensaje,
            string aCadenaConexKey)
        {
            cCadenaConexInfo Info = ConexionInicialALaBaseDeDatos_X_WebConfig_plusInfo(aAppSettings, OmitCryp, ref Mensaje, aCadenaConexKey);
             if (Info == null)
                return String.Empty;
            return Info.cadenaconex;
        }
        /// <summary>
        /// Reads the connection string from appSettings, using aCadenaConexKey or else the
        /// preautentificationcadenaconex key. Any exception is caught, Mensaje is set and an empty
        /// info is returned.
        /// </summary>
        public static cCadenaConexInfo ConexionInicialALaBaseDeDatos_X_WebConfig_plusInfo(
            NameValueCollection aAppSettings,
            bool OmitCryp,
            ref string Mensaje,
            string aCadenaConexKey)
        {
            try
            {
                string CadenaConexKey = cUtilMiravia.AppSetting_PreautentificationCadenaConex;
                if (!String.IsNullOrEmpty(aCadenaConexKey))
                    CadenaConexKey = aCadenaConexKey;


                string CadenaConex = aAppSettings.Get(CadenaConexKey);
                // A value that is missing or only whitespace counts as absent.
                if (IsNull(CadenaConex))
                {
                    Mensaje = "Error: No se encuentra la Cadena de conexión a la base de datos";
                    return new cCadenaConexInfo();
                }

                string TipoCadena = aAppSettings.Get(AppSetting_config_info_type);
                if (IsNull(TipoCadena)) TipoCadena = DefValue_config_info_type_Plan;
                TipoCadena = TipoCadena.Trim().ToLower();
                // Only .net is kept. Every other value, including typos, is treated as plan.
                if (TipoCadena != DefValue_config_info_type_NET) TipoCadena = DefValue_config_info_type_Plan;


                string TipoConex = aAppSettings.Get(cUtilMiravia.AppSetting_tipoconnex);
                if (IsNull(TipoConex))
                    TipoConex = DefValue_tipoconnex_sqlserver;
                TipoConex = TipoConex.Trim().ToLower();

                string TipoBD = aAppSettings.Get(cUtilMiravia.AppSetting_tipobd);
                if (IsNull(TipoBD))
                    TipoBD = DefValue_tipobd_sqlserver;
                TipoBD = TipoBD.Trim().ToLower();


                // Decryption runs before the prefix is extracted, so a [..] prefix stored in an
                // encrypted value is only visible after decrypting. Reversing these two steps
                // would miss it.
                if (!OmitCryp)
                {
                    if (!ComprobarEnciptacion(aAppSettings, ref Mensaje, ref CadenaConex))
                        return new cCadenaConexInfo();
                }

                CadenaConex = Extraer_TipoConexYTipoBd(CadenaConex, ref TipoConex, ref TipoBD, ref TipoCadena);
                // Only plan style strings are rewritten from server/database/uid/pwd into .NET
                // keys.
                if(TipoCadena == DefValue_config_info_type_Plan)
                    CadenaConex = _UtilMiravia.cUtilConexionString.ConvertirCadenaSQLServer_VB6_to_PuntoNet(CadenaConex);
               
                cCadenaConexInfo Ret = new cCadenaConexInfo();
                Ret.cadenaconex = CadenaConex;
                Ret.tipoConex = TipoConex;
                Ret.tipoBD_ = TipoBD;
                Ret.estilo = TipoCadena;
                return Ret;

            }
            catch (Exception Err)
            {
                Mensaje = Err.Message;
                return new cCadenaConexInfo();
            }
        }
        /// <summary>
        /// Returns the raw tipobd setting, untrimmed and possibly null, without the defaulting the
        /// lookups apply.
        /// </summary>
        public static string TipoDeBBD(NameValueCollection aAppSettings)
        {
            return aAppSettings.Get(cUtilMiravia.AppSetting_tipobd);
        }

        /// <summary>
        /// Obtiene la cadena de conexión a partir de la clave_de_registro y
        /// la opción
        /// </summary>
        /// <param name="aAppSettings">Array de configuración que contiene las opciones de autentificación.</param>
        /// <param name="aKey">Nombre la  clave bajo la que está la cadena de conexión</param>
        /// <param name="aKeyRoot">Raíz de la clave del registro.</param>
        /// <returns>String de la base de datos</returns>
        /// <param name="OmitCryp">Indica si se ha de omitir la encriptación</param>
        /// <param name="Mensaje">Si se produce algún error y se omite no desencriptar, devolvera "Error: No se encuentra la Cadena de conexión a la base de datos"</param>
        public static string ConexionInicialALaBaseDeDatos_X_CalveDeRegistro(
            NameValueCollection aAppSettings,
            string aKey,
            string aKeyRoot,
              bool OmitCryp,
            ref string Mensaje)
        {
            cCadenaConexInfo Info = ConexionInicialALaBaseDeDatos_X_CalveDeRegistro_plusInfo(aAppSettings, aKey, aKeyRoot, OmitCryp, ref Mensaje);
               if (Info == null)
                return String.Empty;
            return Info.cadenaconex;
        }
        /// <summary>
        /// Reads the connection string from the named value under aKeyRoot in HKEY_LOCAL_MACHINE.
        /// Empty arguments fall back to config_info_rootkey and config_info_name, and then to the
        /// built-in defaults.
        /// </summary>
        public static cCadenaConexInfo ConexionInicialALaBaseDeDatos_X_CalveDeRegistro_plusInfo(
            NameValueCollection aAppSettings,
            string aKey,
            string aKeyRoot,
              bool OmitCryp,
            ref string Mensaje)
        {
            try
            {
                if (IsNull(aKeyRoot))
                {
                    aKeyRoot = aAppSettings.Get(AppSetting_config_info_rootkey);
                    if (IsNull(aKeyRoot))
                        aKeyRoot = DefValue_config_info_rootkey;
                }
                if (IsNull(aKey))
                {
                    aKey = aAppSettings.Get(AppSetting_config_info_name);
                    if (IsNull(aKey))
                        aKey = DefValue_config_info_name;
                }

               string TipoCadena = aAppSettings.Get(AppSetting_config_info_type);
                if (IsNull(TipoCadena)) TipoCadena = DefValue_config_info_type_Plan;
                TipoCadena = TipoCadena.Trim().ToLower();
                if (TipoCadena != DefValue_config_info_type_NET) TipoCadena = DefValue_config_info_type_Plan;

                string TipoConex = aAppSettings.Get(AppSetting_tipoconnex);
                if (IsNull(TipoConex))
                    TipoConex = DefValue_tipoconnex_sqlserver;
                TipoConex = TipoConex.Trim().ToLower();

                string TipoBD = aAppSettings.Get(AppSetting_tipobd);
                if (IsNull(TipoBD))
                    TipoBD = DefValue_tipobd_sqlserver;
                TipoBD = TipoBD.Trim().ToLower();

                string CadenaConex;
                cCadenaConexInfo Ret = new cCadenaConexInfo();
                // The key is opened read-only and closed when the lookup ends. When it does not
                // exist, an empty info is returned with Mensaje left untouched.
                using (RegistryKey VarClaveRegistro = Registry.LocalMachine.OpenSubKey(aKeyRoot, false))
                if (VarClaveRegistro != null)
                {
                    // A missing value makes GetValue return null. ToString then throws, and the
                    // catch below turns that into an empty info with the exception message.
                    CadenaConex = VarClaveRegistro.GetValue(aKey).ToString();
                    if (!OmitCryp)
                    {
                        if (!ComprobarEnciptacion(aAppSettings, ref Mensaje, ref CadenaConex))
                        {
                            // This replaces the more detailed message set by ComprobarEnciptacion.
                            Mensaje = "Error al comprobar la encriptación";
                            return new cCadenaConexInfo();
                        }
                    }
                    CadenaConex = Extraer_TipoConexYTipoBd(CadenaConex, ref TipoConex, ref TipoBD, ref TipoCadena);
                    if (TipoCadena == DefValue_config_info_type_Plan)
                        CadenaConex = _UtilMiravia.cUtilConexionString.ConvertirCadenaSQLServer_VB6_to_PuntoNet(CadenaConex);
                    Ret.cadenaconex = CadenaConex;
                    Ret.tipoConex = TipoConex;
                    Ret.tipoBD_ = TipoBD;
                    Ret.estilo = TipoCadena;
                    return Ret;
                }
                else
                    return new cCadenaConexInfo();
            }
            catch (Exception Err)
            {
                Mensaje = Err.Message;
                return new cCadenaConexInfo();
            }
        }

        /// <summary>
        /// Se comprueba si se ha de aplicar la desencriptación, si es así
        /// se carga el parámetro de la desencriptación y se desencripta la cadena
        /// </summary>
        /// <param name="aAppSettings">AppSetting</param>
        /// <param name="Mensaje">Mensaje de error, si no lo hay estará implícito al comprobar si es una cadena o no</param>
        /// <param name="Cadena">Cadena a desencriptar</param>
        /// <returns>True: No se hay error</returns>
        private static bool ComprobarEnciptacion(NameValueCollection aAppSettings, ref string Mensaje, ref string Cadena)
        {
            try
            {
                string Mensaje_interno = "";
                string ModoEncriptacion = aAppSettings[cUtilMiravia.AppSetting_ModoEncriptacion];
                if (IsNull(ModoEncriptacion))
                    return true;
                if (ModoEncriptacion == "0")
                    return true;
                string TmpPas1 = cUtilMiravia.DefValue_config_info_rootkey;
                // The comparison with defkey is trimmed and case-insensitive, but a non-matching
                // value is passed on exactly as written.
                if (ModoEncriptacion.ToLower().Trim() != cUtilMiravia.DefValue_ModoEncriptacion)
                    TmpPas1 = ModoEncriptacion;

                string OutCadena= _UtilCr.cUtilCr.FastDecrypt(Cadena, TmpPas1, ref Mensaje_interno);
                // Success is judged only by FastDecrypt leaving its message empty. Cadena is
                // replaced only in that case.
                if ( IsNull(Mensaje_interno))
                {
                    Cadena = OutCadena;
                    return true;
                }
                Mensaje = "Error: al Desencriptar la cadena de conexión:" + Mensaje_interno;
                return false;
            }
            catch (Exception Err)
            {
                // On an exception Cadena is cleared, so callers must not go on using it.
                Cadena = "";
                Mensaje = Err.Message;
                return false;
            }
        }
        /// <summary>
        /// True for null, empty or whitespace-only strings. Trim with an empty char array trims
        /// whitespace.
        /// </summary>
        protected static bool IsNull(string Cadena)
        {
            if (Cadena == null)
                return true;
            return Cadena.Trim("".ToCharArray()) == "";
        }
    }
}
