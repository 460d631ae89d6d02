// Example host: does a Windows client's part with KGnNotas, which there is created by its ProgId.
// Arguments: server address, service name, user, password.
using System;
using System.Linq;
using KGnNotasBD;

class Program
{
    /// <summary>
    /// Renders nested object arrays recursively in braces and null as "null", so { 1, { "a", 2 } }
    /// prints as {1, {a, 2}}.
    /// </summary>
    static string Show(object value)
    {
        var array = value as object[];
        return array == null ? (value ?? "null").ToString() : "{" + string.Join(", ", array.Select(Show)) + "}";
    }

    static void Main(string[] args)
    {
        using (var notas = new KGnNotas())
        {
            notas.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // User and password travel in one array, and any result other than 0 ends the program
            // after printing error.
            int login = notas.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login != 0)
                return;
            Console.WriteLine("BuscarFechaServidor: " + notas.BuscarFechaServidor());
            int recsOut;
            // The parameter array gives the value 10 for :ID; ownerData starts null and both are
            // passed by reference.
            object param = new object[] { 10 }, ownerData = null;
            object records = notas.AS_GetRecords("Empleados", -1, out recsOut, 0, "SELECT * FROM EMPLEADOS WHERE ID = :ID", ref param, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " " + Show(records));
            // The statement comes first in the array, followed by its parameter values.
            int result = notas.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET ACTIVO = 1 WHERE ID = :ID", 10 }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + result + " " + Show(dataOut) + " " + error);
        }
    }
}
