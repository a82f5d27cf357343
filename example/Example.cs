using System;
using KBpBanelBD;

namespace Example
{
    /// <summary>
    /// Does what a COM client does: connects, logs in, reads the server's date and runs one SQL text.
    /// Arguments: address, binding, user, password, SQL.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KBpBanel servidor = new KBpBanel();
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine("Login: " + error);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
            if (servidor.EjecutarSQL(new object[] { args[4] }, out datos, out error) == 1)
            {
                Console.WriteLine("SQL: " + error);
            }
            else
            {
                foreach (object[] fila in (object[])datos)
                {
                    Console.WriteLine(string.Join(" | ", fila));
                }
            }
            servidor.Dispose();
            return 0;
        }
    }
}
