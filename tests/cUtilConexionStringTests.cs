/*
 * Checks with xUnit how connection strings are split into parameters, converted between the
 * server, database, uid and pwd style and the Data Source, Initial Catalog style, and how a
 * leading bracketed block of type settings is taken off the front of a string. Each test builds
 * its input inline and compares exact strings, so spacing and key order in the expected values
 * matter.
 */
using _UtilMiravia;
using Xunit;

namespace _UtilMiravia.Tests
{
    public class cUtilConexionStringTests
    {
        [Fact]
        public void LeeLosParametrosSinDistinguirMayusculas()
        {
            // Keys match without regard to case and values come back trimmed; only the first
            // equals sign splits a pair, so pwd keeps a=b, a missing key gives an empty string,
            // and ToString returns the input unchanged.
            cUtilConexionString Cadena = new cUtilConexionString("Server= SRV01 ;DataBase=PLAN;pwd=a=b");
            Assert.Equal("SRV01", Cadena.GetParametro("SERVER"));
            Assert.Equal("PLAN", Cadena.GetParametro("database"));
            Assert.Equal("a=b", Cadena.GetParametro("pwd"));
            Assert.Equal("", Cadena.GetParametro("uid"));
            Assert.Equal("Server= SRV01 ;DataBase=PLAN;pwd=a=b", Cadena.ToString());
        }

        [Fact]
        public void ConvierteDePlanANet()
        {
            // The expected text adds Persist Security Info, network=dbmssocn followed by two
            // spaces and the default application name, in this exact order.
            Assert.Equal("Data Source=SRV01;Initial Catalog=PLAN;Persist Security Info=True;User ID=sa;Password=secreto; network=dbmssocn;  Application Name=PLANWEB.Net;",
                cUtilConexionString.ConvertirCadenaSQLServer_VB6_to_PuntoNet("server=SRV01;database=PLAN;uid=sa;pwd=secreto"));
        }

        [Fact]
        public void ConvierteDePlanANet_QuitaLasPartesVaciasYConservaElNombreDeAplicacion()
        {
            // database= has an empty value, so no Initial Catalog appears, and without uid or pwd
            // the User ID and Password parts are left out; an Application Name given in the input
            // replaces the default one.
            Assert.Equal("Data Source=SRV01;Persist Security Info=True; network=dbmssocn;  Application Name=Informes;",
                cUtilConexionString.ConvertirCadenaSQLServer_VB6_to_PuntoNet("server=SRV01;database=;Application Name=Informes"));
        }

        [Fact]
        public void ConvierteDeNetAPlan()
        {
            // In this direction a missing password still yields pwd= with an empty value, and the
            // parts are joined by a semicolon and a space.
            Assert.Equal("driver={SQL Server}; server=SRV01; uid=sa; pwd=; database=PLAN",
                cUtilConexionString.ConvertirCadenaSQLServer_PuntoNet_to_VB6("Data Source=SRV01;Initial Catalog=PLAN;User ID=sa"));
        }

        [Fact]
        public void ExtraeElBloqueDeTipos()
        {
            // The ref values start at the defaults; the block overrides each one it names, the
            // values come back lowercased and the returned rest is trimmed.
            string TipoConex = "sqlserver", TipoBD = "sqlserver", TipoCadena = "plan";
            string Resto = cUtilMiravia.Extraer_TipoConexYTipoBd(" [TipoBD=Oracle;tipoconn=odbc;config_info_type=.net] User Id=x ", ref TipoConex, ref TipoBD, ref TipoCadena);
            Assert.Equal("User Id=x", Resto);
            Assert.Equal("oracle", TipoBD);
            Assert.Equal("odbc", TipoConex);
            Assert.Equal(".net", TipoCadena);
        }

        [Fact]
        public void ExtraeElBloqueDeTipos_SinBloqueOSinCierreOConClavesVaciasConservaLosValores()
        {
            // The values stay as they were for three inputs: no block, an opening bracket with no
            // closing one, which returns the whole input, and keys with empty values, whose block
            // is still removed.
            string TipoConex = "sqlserver", TipoBD = "sqlserver", TipoCadena = "plan";
            Assert.Equal("server=S", cUtilMiravia.Extraer_TipoConexYTipoBd("server=S", ref TipoConex, ref TipoBD, ref TipoCadena));
            Assert.Equal("[tipobd=oracle server=S", cUtilMiravia.Extraer_TipoConexYTipoBd("[tipobd=oracle server=S", ref TipoConex, ref TipoBD, ref TipoCadena));
            Assert.Equal("server=S", cUtilMiravia.Extraer_TipoConexYTipoBd("[tipobd=;tipoconn=]server=S", ref TipoConex, ref TipoBD, ref TipoCadena));
            Assert.Equal("sqlserver", TipoBD);
            Assert.Equal("sqlserver", TipoConex);
            Assert.Equal("plan", TipoCadena);
        }
    }
}
