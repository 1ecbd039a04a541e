using System;
using System.Configuration;
using _UtilMiravia;

namespace Example
{
    /// <summary>
    /// Obtiene la cadena de conexión con los appSettings de Example.exe.config, como lo haría la aplicación web
    /// </summary>
    class Program
    {
        static void Main()
        {
            string Mensaje = "";
            cCadenaConexInfo Info = cUtilMiravia.ConexionInicialALaBaseDeDatos_plusInfo(ConfigurationManager.AppSettings, "", "", false, ref Mensaje);
            Console.WriteLine(Info.cadenaconex);
            Console.WriteLine(Info.tipoConex);
            Console.WriteLine(Info.tipoBD_);
            Console.WriteLine(Info.estilo);
            Console.WriteLine(Mensaje);
        }
    }
}
