// Plays the part of the COM host (a Delphi program): dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using KAcPautlBD;

static class Program
{
    static void Main(string[] args)
    {
        KAcPautl server = new KAcPautl();
        // HOST and PORT pick the application server, and the next call needs them. Any call before
        // a successful ProgramLogin is refused by the server, so login comes first.
        server.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        // A nonzero result is a refused login. Then only the error text is printed and no other
        // call is made.
        if (server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) != 0)
        {
            Console.WriteLine("ProgramLogin: " + error);
        }
        else
        {
            Console.WriteLine("ProgramLogin: " + string.Join(", ", (object[])dataOut));
            // Generic gets the same user and password array, and prints its returned count next to
            // the data it sends back.
            int count = server.Generic(new object[] { args[2], args[3] }, out dataOut);
            Console.WriteLine("Generic: " + count + " -> " + string.Join(", ", (object[])dataOut));
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            server.EjecutarSQL(new object[] { "SELECT * FROM usuarios WHERE usuario = '" + args[2] + "'" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + string.Join(", ", (object[])dataOut));
        }
        // Dispose ends the client. Any call after it throws.
        server.Dispose();
    }
}
