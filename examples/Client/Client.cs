// Example client: does what a COM client of AppServerProxy does. Client.exe HOST PORT USER PASSWORD
namespace Client
{
    using System;
    using RemoteDataAccess;

    /// <summary>
    /// Shows the round trip a COM client makes: log in, store two rows under the "Customers"
    /// provider, then read them back along with the provider list and the server's date. It uses
    /// args[0] as host, args[1] as port, args[2] as user and args[3] as password.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // A result of 1 means the login failed. The error text is printed and the program
            // exits with code 1; any other result carries on.
            if (proxy.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }

            int errorCount, recsOut;
            object ownerData = null, parameters = DBNull.Value;
            proxy.AS_ApplyUpdates("Customers", new object[] { 1, "Ana" }, 0, out errorCount, ref ownerData);
            proxy.AS_ApplyUpdates("Customers", new object[] { 2, "Luis" }, 0, out errorCount, ref ownerData);
            // A Count of -1 asks for every row. Each element of the result is one row, an object[]
            // like the Delta sent above.
            object[] rows = (object[])proxy.AS_GetRecords("Customers", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            foreach (object[] row in rows)
            {
                Console.WriteLine(string.Join(", ", row));
            }
            Console.WriteLine("Providers: " + proxy.AS_GetProviderNames());
            Console.WriteLine("Server date: " + proxy.BuscarFechaServidor());
            // Closes the proxy's connection to the app server.
            proxy.Dispose();
            return 0;
        }
    }
}
