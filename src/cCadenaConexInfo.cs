/*
 * Holds a connection string with its style, connection type and database type, defaulting to plan
 * style and SQL Server.
 */
using System;

namespace _UtilMiravia
{
    public class cCadenaConexInfo
    {
        public string cadenaconex = String.Empty;
        public string estilo = cUtilMiravia.DefValue_config_info_type_Plan;
        public string tipoConex = cUtilMiravia.DefValue_tipoconnex_sqlserver;
        public string tipoBD_ = cUtilMiravia.DefValue_tipobd_sqlserver;
    }
}
