using System;
using System.Data.SqlClient;
using System.Collections;

namespace _UtilMiravia
{
    /// <summary>
    /// Plan means server/database/uid/pwd style keys. DotNet means Data Source/Initial Catalog
    /// style keys.
    /// </summary>
    public enum eTipoCadenaDeConexion
    {
        Plan,
        DotNet,
    }
    /// <summary>
    /// Con el tipo Plan:
    /// Funciones para tratar las cadenas de conexión:
    /// data source=SERVIDOR;Database=BASEDATOS;Uid=sa;Password=
    /// </summary>
    /// 
    /// <summary>
    /// Con el tipo DotNet, el tratamiento es diferente:
    /// El permer parámetro se omite de building
    /// -Building:             Data Source=SERVIDOR;Initial Catalog=BASEDATOS;Persist Security Info=True;User ID=SA
    /// -Plan (Visual Basic):  data source=SERVIDOR;Database=BASEDATOS;Uid=SA;Password=
    /// 
    /// Pero los nombres se usan según el val basic:
    /// data source = Data Source
    /// Database    = Initial Catalog
    /// Uid         = User ID
    /// Password    = Password
    /// </summary>
    public class cUtilConexionString
    {
        eTipoCadenaDeConexion Tipo;
        /// <summary>
        /// Ctr
        /// Asumie eTipoCadenaDeConexion.Plan
        /// </summary>
        public cUtilConexionString(string p_Str)
            : this(p_Str,  eTipoCadenaDeConexion.Plan)
        {

        }

        private string Str = "";
        private Hashtable Params = new Hashtable();
        /// <summary>
        /// Separador
        /// </summary>
        private char[] Sep = new char[] { ';' };

        /// <summary>
        /// Carga los atributos de conexión en la clase
        /// </summary>
        /// <param name="p_Str">Cadena inicial de conexión</param>
        /// <param name="TipoCadena">Estilo de las cadenas de conexión</param>
        public cUtilConexionString(string p_Str, eTipoCadenaDeConexion TipoCadena)
        {
            Tipo = TipoCadena;
            Str = p_Str == null ? "" : p_Str;
            // At most 100 segments are produced, and the 100th keeps any remaining semicolons in
            // its text.
            string[] Campos = Str.Split(this.Sep, 100);
            if (Campos == null) return;
            for (int i = 0; i < Campos.Length; i++)
            {
                string Item = Campos[i];
                string Key, Val;
                // The split is at the first =, so a value may itself contain =. Keys are
                // lowercased and values keep their case.
                int IndxIg = Item.IndexOf("=");
                if (IndxIg > 0)
                {
                    Key = Item.Substring(0, IndxIg).ToLower().Trim();
                    Val = Item.Substring(IndxIg + 1, Item.Length - IndxIg - 1).Trim();
                }
                else
                {
                    // A segment with no = is stored with itself as both key and value. An empty
                    // segment, e.g. after a trailing ;, is stored under the key "".
                    Key = Item.Trim();
                    Val = Item.Trim();
                }
                // Hashtable.Add throws on a repeated key, so a duplicate parameter, or two empty
                // segments, makes the constructor fail.
                Params.Add(Key, Val);
            }
        }
        /// <summary>
        /// Obtiene la cadena original
        /// </summary>
        /// <returns>Cadena completa original</returns>
        public override string ToString()
        {
            return this.Str;
        }
        /// <summary>
        /// Obtiene el valor de un determinado parámetro
        /// </summary>
        /// <param name="ParamName">
        /// Si es de tipo Plan:
        ///     DataSource or Data Source
        ///     Database or Initial Catalog
        /// Uid    User ID
        /// Password
        /// dxxx: otros exepto:
        ///     ApplicationName or Application Name
        ///     Password
        ///     UserID or User Id ID
        ///     DataSource or Data Source
        ///     Database or Initial Catalog
        ///     
        /// </param>
        /// <returns>Valor contenido en la cadena</returns>
        public string GetParametro(string ParamName)
        {
            // Lookup is case-insensitive because keys were lowercased when stored. A missing key
            // gives "", never null.
            if (Params.Contains(ParamName.ToLower()))
                return Params[ParamName.ToLower()].ToString();
            return "";
        }


        /// <summary>
        /// Example: server=S;database=D;uid=u;pwd=p becomes Data Source=S;Initial Catalog=D;Persist
        /// Security Info=True;User ID=u;Password=p; network=dbmssocn;  Application
        /// Name=&lt;default&gt;;. Only the server, database, uid and pwd keys are read.
        /// </summary>
        public static string ConvertirCadenaSQLServer_VB6_to_PuntoNet(string cadena)
        {
            cUtilConexionString Objeto = new cUtilConexionString(cadena);

            string inicio = "Data Source=PARAMSERVER;Initial Catalog=PARAMBASEDATOS;Persist Security Info=True;User ID=PARAMUSER;Password=PARAMPASSWORD; network=dbmssocn; ";

            string p_Server = Objeto.GetParametro("server");
            string p_Database = Objeto.GetParametro("database");
            string p_uid = Objeto.GetParametro("uid");
            string p_pwd = Objeto.GetParametro("pwd");
            
            // An empty or missing part is removed together with its key and its semicolon, rather
            // than left as an empty value.
            if (String.IsNullOrEmpty(p_Server)) inicio = inicio.Replace("Data Source=PARAMSERVER;", String.Empty);
            else inicio = inicio.Replace("PARAMSERVER", p_Server);
            if (String.IsNullOrEmpty(p_Database)) inicio = inicio.Replace("Initial Catalog=PARAMBASEDATOS;", String.Empty);
            else inicio = inicio.Replace("PARAMBASEDATOS", p_Database);
            if (String.IsNullOrEmpty(p_uid)) inicio = inicio.Replace("User ID=PARAMUSER;", String.Empty);
            else inicio = inicio.Replace("PARAMUSER", p_uid);
            if (String.IsNullOrEmpty(p_pwd)) inicio = inicio.Replace("Password=PARAMPASSWORD;", String.Empty);
            else inicio = inicio.Replace("PARAMPASSWORD", p_pwd);

            string p_applicationname = Objeto.GetParametro("application name");
            
            
            // An application name key from the source string is carried over; otherwise the fixed
            // default name is appended.
            if (!String.IsNullOrEmpty(p_applicationname))
                inicio = inicio + " Application Name=" + p_applicationname + ";";
            else inicio += " Application Name=PLANWEB.Net;";

            return inicio;
        }

        /// <summary>
        /// Reads data source, initial catalog, user id and password. Any of them that is missing
        /// becomes empty after its key, e.g. uid=;.
        /// </summary>
        public static string ConvertirCadenaSQLServer_PuntoNet_to_VB6(string cadena)
        {
            cUtilConexionString Objeto = new cUtilConexionString(cadena);

            string cadenaDePlan = "driver={SQL Server}; server=PARAMSERVER; uid=PARAMUSER; pwd=PARAMPASSWORD; database=PARAMBASEDATOS";

            cadenaDePlan = cadenaDePlan.Replace("PARAMSERVER", Objeto.GetParametro("data source"));
            cadenaDePlan = cadenaDePlan.Replace("PARAMBASEDATOS", Objeto.GetParametro("initial catalog"));
            cadenaDePlan = cadenaDePlan.Replace("PARAMUSER", Objeto.GetParametro("user id"));
            cadenaDePlan = cadenaDePlan.Replace("PARAMPASSWORD", Objeto.GetParametro("password"));

            return cadenaDePlan;
        }

    }
}
