using System;
using System.Runtime.InteropServices;
using KAcPautlBD;
using Xunit;

public class KAcPautlTests : IClassFixture<StandIn>
{
    readonly StandIn standIn;

    public KAcPautlTests(StandIn standIn) => this.standIn = standIn;

    /// <summary>
    /// Connects by the name localhost, which matches the certificate, and asserts that login
    /// returned 0. The caller owns and disposes the client it gets back.
    /// </summary>
    KAcPautl LoggedIn(string user)
    {
        KAcPautl server = new KAcPautl();
        server.Set_Appserver("localhost", standIn.Port);
        Assert.Equal(0, server.ProgramLogin(new object[] { user, "clave" }, out _, out _));
        return server;
    }

    [Fact]
    public void ProgramLogin_RefusesAnEmptyUserAndAcceptsAUser()
    {
        using KAcPautl server = new KAcPautl();
        server.Set_Appserver("localhost", standIn.Port);
        // An empty user gets a nonzero code and a message. The same client can then log in, and
        // the user name comes back as the only element of dataOut.
        Assert.NotEqual(0, server.ProgramLogin(new object[] { "", "clave" }, out _, out string error));
        Assert.NotEmpty(error);
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out object dataOut, out error));
        Assert.Equal(new object[] { "ana" }, (object[])dataOut);

        // the server's certificate is for localhost, not for the name asked
        server.Set_Appserver("127.0.0.1", standIn.Port);
        Assert.Throws<COMException>(() => server.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
    }

    [Fact]
    public void Generic_SendsTheDataAndDBNullAsAnEmptyString()
    {
        using KAcPautl server = LoggedIn("ana");
        Assert.Equal(2, server.Generic(new object[] { "a", 7 }, out object dataOut));
        Assert.Equal(new object[] { "a", 7 }, (object[])dataOut);
        // DBNull.Value reaches the server as one empty string, so the echo is a single "" and the
        // count is 1.
        Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, (object[])dataOut);
    }

    [Fact]
    public void BuscarFechaServidor_GivesTheServersClock()
    {
        using KAcPautl server = LoggedIn("ana");
        Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidasAndAsignaEmpresa_ReachTheServer()
    {
        using KAcPautl server = LoggedIn("ana");
        server.ActualizarSalidas("PROG17");
        server.AsignaEmpresa(new object[] { "EMPRESA42" });
        standIn.WaitFor("ActualizarSalidas PROG17");
        standIn.WaitFor("AsignaEmpresa EMPRESA42");
    }

    [Fact]
    public void BuscarPathProgramaArreglo_AnswersEachProgram()
    {
        using KAcPautl server = LoggedIn("ana");
        server.BuscarPathProgramaArreglo(new object[] { "nomina", "pagos" }, "-x", "A", "ana", out object dataOut);
        // Each entry is type/user/program, then a space and the parameters, in input order.
        Assert.Equal(new object[] { "A/ana/nomina -x", "A/ana/pagos -x" }, (object[])dataOut);
    }

    [Fact]
    public void GenerarRMT_ReturnsTheServersAnswer()
    {
        using KAcPautl server = LoggedIn("ana");
        Assert.Equal(3, server.GenerarRMT(new object[] { "2026", "12", "rmt" }));
    }

    [Fact]
    public void EjecutarSQL_ReturnsTheDataAndError()
    {
        using KAcPautl server = LoggedIn("ana");
        Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
        Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
        Assert.Equal("", error);
    }

    [Fact]
    public void MidasCalls_ApplyUpdatesThenGetRecordsGivesTheDataBack()
    {
        using KAcPautl server = LoggedIn("ana");
        object ownerData = "dueño";
        Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("dspClientes", new object[] { "c1", "c2" }, -1, out int errorCount, ref ownerData));
        Assert.Equal(0, errorCount);

        object parameters = DBNull.Value;
        // Reading the same provider gives back the stored array, so RecsOut is its length, 2.
        // Params sent as DBNull.Value come back as an empty string.
        object records = server.AS_GetRecords("dspClientes", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
        Assert.Equal(new object[] { "c1", "c2" }, (object[])records);
        Assert.Equal(2, recsOut);
        Assert.Equal("", parameters);

        Assert.Contains("dspClientes", (string)server.AS_GetProviderNames());
        Assert.Equal(new object[] { "x" }, (object[])server.AS_DataRequest("dspClientes", new object[] { "x" }));
        Assert.Equal(new object[] { "" }, (object[])server.AS_DataRequest("dspClientes", DBNull.Value));
        Assert.Equal("fila", server.AS_RowRequest("dspClientes", "fila", 1, ref ownerData));
        Assert.Equal("dueño", server.AS_GetParams("dspClientes", ref ownerData));
        object executeParams = new object[] { 1 };
        server.AS_Execute("dspClientes", "DELETE FROM clientes", ref executeParams, ref ownerData);
        standIn.WaitFor("AS_Execute dspClientes DELETE FROM clientes");
    }

    [Fact]
    public void ACallBeforeLogin_GivesTheServersFaultAsCOMException()
    {
        using KAcPautl server = new KAcPautl();
        server.Set_Appserver("localhost", standIn.Port);
        COMException error = Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "x" }));
        Assert.Contains("ProgramLogin", error.Message);
    }

    [Fact]
    public void ADroppedConnection_ConnectsAndLogsInAgainWithTheLastLogin()
    {
        using KAcPautl server = LoggedIn("reconecta");
        standIn.Restart();
        Assert.Equal(1, server.GenerarRMT(new object[] { "x" }));
        standIn.WaitFor("ProgramLogin reconecta");
    }

    [Fact]
    public void ProgramLogin_WithNothingListening_ThrowsCOMException()
    {
        using KAcPautl server = new KAcPautl();
        // FreePort returns a port that was free a moment ago, so nothing is expected to answer on
        // it.
        server.Set_Appserver("localhost", StandIn.FreePort());
        Assert.Throws<COMException>(() => server.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
    }

    [Fact]
    public void Dispose_ClosesTheChannel()
    {
        KAcPautl server = LoggedIn("ana");
        server.Dispose();
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "x" })).Message);
    }
}
