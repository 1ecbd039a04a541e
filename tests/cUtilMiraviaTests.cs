/*
 * Tests how the initial database connection string is obtained from appSettings, given as a
 * NameValueCollection, or from a registry value under HKEY_LOCAL_MACHINE, with optional decryption
 * and the bracket block that sets connection type, database type and style. Each test instance
 * builds its own registry root from a fresh GUID, writes into it through Escribir and removes it
 * in Dispose, so tests never see each other's values. Writing there needs a process allowed to
 * create keys under HKEY_LOCAL_MACHINE. Results are checked both as plain strings and as
 * cCadenaConexInfo fields.
 */
using System;
using System.Collections.Specialized;
using Microsoft.Win32;
using _UtilMiravia;
using Xunit;

namespace _UtilMiravia.Tests
{
    /// <summary>
    /// Las pruebas del registro escriben bajo una raíz propia de HKEY_LOCAL_MACHINE y la borran al final.
    /// </summary>
    public class cUtilMiraviaTests : IDisposable
    {
        /// <summary>
        /// Expected converted form of the plain test string, shared by the web.config, registry and
        /// decryption tests.
        /// </summary>
        const string PlanNet = "Data Source=SRV01;Initial Catalog=PLAN;Persist Security Info=True;User ID=sa;Password=secreto; network=dbmssocn;  Application Name=PLANWEB.Net;";
        // Hecha con la orden del README: KT='SOFTWARE\Solsaro\Bases De Datos'; PLAIN='server=SRV01;database=PLAN;uid=sa;pwd=secreto'
        const string EncriptadaDefKey = "O/vywcFO1gG7Qgg+hO2zmG9nn0ZJct0qMlMg/eN808DLkKRRrqBzStj1mkLVdJyoXFxg1SMC+tdP76PrstAVeg==";
        // Hecha con la orden del README: KT='clave de pruebas'; PLAIN='[tipobd=oracle;config_info_type=.net]Data Source=ORA01;User Id=plan'
        const string EncriptadaClavePropia = "9T5ac1e6bMmB8i6lLrGtmys/8Elv4Rjvc/Fowh0G56MLim2fy26jbQKGnJuTK7KWIycvVhHEmmuzjkS5l0d0aV61cZWbQ9klofDn92oVjUZRgeL7ltJLLxpfIiLB6cMr";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID and root.
        /// </summary>
        readonly string RaizPruebas = "SOFTWARE\\UtilMiraviaTests\\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // throwOnMissingSubKey is false because the web.config tests never call Escribir, so
            // their root never exists.
            Registry.LocalMachine.DeleteSubKeyTree(RaizPruebas, false);
        }

        static NameValueCollection Config(params string[] ClavesYValores)
        {
            NameValueCollection Config = new NameValueCollection();
            // Arguments are taken two at a time as key then value; the indexer replaces any
            // earlier value for a repeated key.
            for (int i = 0; i < ClavesYValores.Length; i += 2)
                Config[ClavesYValores[i]] = ClavesYValores[i + 1];
            return Config;
        }

        void Escribir(string Nombre, string Valor)
        {
            // CreateSubKey opens the root when it already exists, so several writes in one test
            // land in the same key.
            using (RegistryKey Clave = Registry.LocalMachine.CreateSubKey(RaizPruebas))
                Clave.SetValue(Nombre, Valor);
        }

        [Fact]
        public void WebConfig_ConvierteLaCadenaPlan()
        {
            string Mensaje = "";
            // tipobd is trimmed and lowercased into tipoBD_, the string is converted to the .NET
            // form, and with modoencriptacion 0 no decryption takes place; connection type and
            // style keep their defaults sqlserver and plan.
            cCadenaConexInfo Info = cUtilMiravia.ConexionInicialALaBaseDeDatos_X_WebConfig_plusInfo(
                Config("preautentificationcadenaconex", "server=SRV01;database=PLAN;uid=sa;pwd=secreto", "tipobd", " Oracle ", "modoencriptacion", "0"),
                false, ref Mensaje, "");
            Assert.Equal("", Mensaje);
            Assert.Equal(PlanNet, Info.cadenaconex);
            Assert.Equal("oracle", Info.tipoBD_);
            Assert.Equal("sqlserver", Info.tipoConex);
            Assert.Equal("plan", Info.estilo);
        }

        [Fact]
        public void WebConfig_LaCadenaNetYLaClavePropiaNoSeConvierten()
        {
            string Mensaje = "";
            // The explicit key name replaces preautentificationcadenaconex, and config_info_type
            // .NET, matched without case, marks the string as already in .NET form, so only the
            // bracket block is removed.
            string Cadena = cUtilMiravia.ConexionInicialALaBaseDeDatos_X_WebConfig(
                Config("otraclave", "[tipoconn=odbc]Data Source=S;Initial Catalog=D", "config_info_type", ".NET"),
                false, ref Mensaje, "otraclave");
            Assert.Equal("", Mensaje);
            Assert.Equal("Data Source=S;Initial Catalog=D", Cadena);
        }

        [Fact]
        public void WebConfig_SinCadenaDaMensajeYCadenaVacia()
        {
            // A missing key and a value made only of spaces give the same error text and an empty
            // string.
            foreach (NameValueCollection Ajustes in new[] { Config(), Config("preautentificationcadenaconex", "  ") })
            {
                string Mensaje = "";
                cCadenaConexInfo Info = cUtilMiravia.ConexionInicialALaBaseDeDatos_X_WebConfig_plusInfo(Ajustes, false, ref Mensaje, "");
                Assert.Equal("Error: No se encuentra la Cadena de conexión a la base de datos", Mensaje);
                Assert.Equal("", Info.cadenaconex);
            }
        }

        [Fact]
        public void Registro_LeeYConvierteElValor()
        {
            Escribir("MIRAVIA", "server=SRV01;database=PLAN;uid=sa;pwd=secreto");
            string Mensaje = "";
            // With empty name and root arguments the root comes from config_info_rootkey and the
            // value is read under the name MIRAVIA.
            string Cadena = cUtilMiravia.ConexionInicialALaBaseDeDatos_X_CalveDeRegistro(
                Config("config_info_rootkey", RaizPruebas), "", "", false, ref Mensaje);
            Assert.Equal("", Mensaje);
            Assert.Equal(PlanNet, Cadena);
        }

        [Fact]
        public void Registro_RaizInexistenteOValorInexistente()
        {
            string Mensaje = "";
            // When the given root does not exist yet the result is empty and Mensaje is left
            // unset; once the root exists but lacks the value, a message is set, which is why
            // Mensaje is not reset in between.
            cCadenaConexInfo Info = cUtilMiravia.ConexionInicialALaBaseDeDatos_X_CalveDeRegistro_plusInfo(
                Config(), "MIRAVIA", RaizPruebas, false, ref Mensaje);
            Assert.Equal("", Info.cadenaconex);
            Assert.Equal("", Mensaje);

            Escribir("OTRO", "server=S");
            Info = cUtilMiravia.ConexionInicialALaBaseDeDatos_X_CalveDeRegistro_plusInfo(
                Config(), "MIRAVIA", RaizPruebas, false, ref Mensaje);
            Assert.Equal("", Info.cadenaconex);
            Assert.NotEqual("", Mensaje);
        }

        [Fact]
        public void EligeElOrigenSegunModoPreautentificacion()
        {
            Escribir("MIRAVIA", "server=REG");
            // modopreautentificacion is trimmed and matched without case: WebConfig reads the
            // appSettings string and basedatos reads the registry value; TipoDeBBD returns tipobd
            // as stored, while the info object holds it trimmed and lowercased.
            NameValueCollection Ajustes = Config("modopreautentificacion", " WebConfig ", "preautentificationcadenaconex", "server=WEB",
                "config_info_rootkey", RaizPruebas, "tipobd", " Access ");
            string Mensaje = "";
            Assert.Contains("Data Source=WEB;", cUtilMiravia.ConexionInicialALaBaseDeDatos(Ajustes, "", "", false, ref Mensaje));
            Ajustes["modopreautentificacion"] = "basedatos";
            cCadenaConexInfo Info = cUtilMiravia.ConexionInicialALaBaseDeDatos_plusInfo(Ajustes, "", "", false, ref Mensaje);
            Assert.Contains("Data Source=REG;", Info.cadenaconex);
            Assert.Equal("access", Info.tipoBD_);
            Assert.Equal(" Access ", cUtilMiravia.TipoDeBBD(Ajustes));
            Assert.Equal("", Mensaje);
        }

        [Fact]
        public void Desencripta_WebConfigConDefKey()
        {
            string Mensaje = "";
            // DefKey, trimmed and matched without case, selects decryption with a built-in key,
            // and the decrypted string is then converted like a plain one.
            string Cadena = cUtilMiravia.ConexionInicialALaBaseDeDatos_X_WebConfig(
                Config("preautentificationcadenaconex", EncriptadaDefKey, "modoencriptacion", " DefKey "), false, ref Mensaje, "");
            Assert.Equal("", Mensaje);
            Assert.Equal(PlanNet, Cadena);
        }

        [Fact]
        public void Desencripta_RegistroConClavePropiaAntesDeExtraerElBloque()
        {
            Escribir("MIRAVIA", EncriptadaClavePropia);
            string Mensaje = "";
            // Any other modoencriptacion value is used as the key itself; decryption runs before
            // the bracket block is read, because the block sits inside the encrypted text.
            cCadenaConexInfo Info = cUtilMiravia.ConexionInicialALaBaseDeDatos_X_CalveDeRegistro_plusInfo(
                Config("modoencriptacion", "clave de pruebas"), "", RaizPruebas, false, ref Mensaje);
            Assert.Equal("", Mensaje);
            Assert.Equal("Data Source=ORA01;User Id=plan", Info.cadenaconex);
            Assert.Equal("oracle", Info.tipoBD_);
            Assert.Equal(".net", Info.estilo);
        }

        [Fact]
        public void Desencripta_ConClaveErroneaDaError()
        {
            string Mensaje = "";
            // A wrong key makes decryption fail, so the web.config path returns an empty string
            // and a message with this prefix.
            cCadenaConexInfo Info = cUtilMiravia.ConexionInicialALaBaseDeDatos_X_WebConfig_plusInfo(
                Config("preautentificationcadenaconex", EncriptadaDefKey, "modoencriptacion", "otra clave"), false, ref Mensaje, "");
            Assert.StartsWith("Error: al Desencriptar la cadena de conexión:", Mensaje);
            Assert.Equal("", Info.cadenaconex);

            Escribir("MIRAVIA", EncriptadaClavePropia);
            Mensaje = "";
            // The registry path reports the same failure with a different message, here for a
            // value encrypted with the test key and read with defkey.
            Info = cUtilMiravia.ConexionInicialALaBaseDeDatos_X_CalveDeRegistro_plusInfo(
                Config("modoencriptacion", "defkey"), "", RaizPruebas, false, ref Mensaje);
            Assert.Equal("Error al comprobar la encriptación", Mensaje);
            Assert.Equal("", Info.cadenaconex);
        }
    }
}
