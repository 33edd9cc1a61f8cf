using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KPnPcinfBD.Tests
{
    /// <summary>
    /// xUnit builds one StandIn for the whole class and disposes it after the last test, so these
    /// tests share one back-end process.
    /// </summary>
    public class KPnPcinfTests : IClassFixture<StandIn>
    {
        readonly StandIn standIn;
        /// <summary>
        /// These are targets for out and ref arguments. xUnit makes a new instance per test, so
        /// ownerData starts null in each.
        /// </summary>
        object dataOut, ownerData;
        string error;

        public KPnPcinfTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Asserting the login here makes a failed login fail the test at once rather than in a
        /// later call. The caller disposes the result.
        /// </summary>
        static KPnPcinf LoggedIn(string port)
        {
            var server = new KPnPcinf();
            server.Set_Appserver("localhost", port);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out _, out _));
            return server;
        }

        [Fact]
        public void ProgramLogin_echoes_the_data_or_gives_the_servers_error()
        {
            using var server = new KPnPcinf();
            server.Set_Appserver("localhost", standIn.Port);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "clave" }, dataOut);
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Usuario no informado", error);
        }

        [Fact]
        public void AS_GetRecords_gives_back_what_AS_ApplyUpdates_applied()
        {
            using var server = LoggedIn(standIn.Port);
            int errorCount, recsOut;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("clientes", new object[] { "Ana", "Luis" }, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // The ref argument goes in as 5 and the test expects it to come back as an empty
            // string.
            object parameters = 5;
            Assert.Equal(new object[] { "Ana", "Luis" }, server.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
            Assert.Equal("clientes", server.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_gives_back_the_params_of_AS_Execute()
        {
            using var server = LoggedIn(standIn.Port);
            object parameters = new object[] { 1, "x" };
            server.AS_Execute("pedidos", "select 1", ref parameters, ref ownerData);
            Assert.Equal(new object[] { 1, "x" }, server.AS_GetParams("pedidos", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_and_AS_DataRequest_reach_the_server()
        {
            using var server = LoggedIn(standIn.Port);
            Assert.Equal("fila", server.AS_RowRequest("clientes", "fila", 1, ref ownerData));
            Assert.Equal(new object[] { "dato" }, server.AS_DataRequest("clientes", new object[] { "dato" }));
            // DBNull.Value as data is expected to arrive as a one-item array holding an empty
            // string.
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("clientes", DBNull.Value));
        }

        [Fact]
        public void Generic_echoes_the_data_and_sends_DBNull_as_an_empty_string()
        {
            using var server = LoggedIn(standIn.Port);
            Assert.Equal(2, server.Generic(new object[] { "x", 1 }, out dataOut));
            Assert.Equal(new object[] { "x", 1 }, dataOut);
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void The_back_ends_own_calls_reach_it()
        {
            using var server = LoggedIn(standIn.Port);
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            server.ActualizarSalidas("PRG01");
            server.AsignaEmpresa(new object[] { "EMP01" });
            Assert.True(standIn.Printed("ActualizarSalidas(PRG01)"));
            Assert.True(standIn.Printed("AsignaEmpresa([EMP01])"));
            server.BuscarPathProgramaArreglo(new object[] { "ventas" }, "x=1", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "/A/ana/ventas?x=1" }, dataOut);
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_Procesar_and_Progreso_answer_with_the_data()
        {
            using var server = LoggedIn(standIn.Port);
            // A non-empty statement is handed to Procesar, which echoes the data with 0. An empty
            // one gives 1 and the error.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia SQL vacía", error);
            Assert.Equal(0, server.Procesar(new object[] { "p" }, out dataOut, out error));
            Assert.Equal(new object[] { "p" }, dataOut);
            Assert.Equal(0, server.Progreso(new object[] { "q" }, out dataOut, out error));
            Assert.Equal(new object[] { "q" }, dataOut);
        }

        [Fact]
        public void A_server_fault_becomes_a_COMException_with_its_text()
        {
            using var server = LoggedIn(standIn.Port);
            Assert.Contains("ninguno", Assert.Throws<COMException>(() => server.AS_GetParams("ninguno", ref ownerData)).Message);
        }

        [Fact]
        public void A_lost_session_is_retried_or_reported()
        {
            using var own = new StandIn();
            using var server = LoggedIn(own.Port);
            int recsOut;
            object parameters = DBNull.Value;
            // Restart kills the process, dropping the session, and clears the captured output.
            // Printed then sees only the new process's lines.
            own.Restart();
            Assert.Equal(new object[0], server.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            // The call is expected to have logged in again with the first login's data before
            // succeeding.
            Assert.True(own.Printed("ProgramLogin([ana])"));
            own.Restart();
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            own.Restart();
            Assert.Equal(0, server.Progreso(new object[] { "q" }, out dataOut, out error));
            Assert.Equal(new object[] { "q" }, dataOut);
            own.Restart();
            // Unlike the calls above, Generic is expected to report the lost session as a
            // COMException ending with this text.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out dataOut)).Message);
            Assert.Equal(0, server.Procesar(new object[] { "p" }, out dataOut, out error));
            // Procesar is expected to return 0 but give an error text.
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ProgramLogin_with_no_back_end_returns_0_and_the_error()
        {
            using var server = new KPnPcinf();
            // FreePort gives a port that was free a moment ago, so nothing listens there.
            server.Set_Appserver("localhost", StandIn.FreePort());
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void A_call_before_Set_Appserver_is_a_COMException()
        {
            Assert.Throws<COMException>(() => new KPnPcinf().BuscarFechaServidor());
        }
    }
}
