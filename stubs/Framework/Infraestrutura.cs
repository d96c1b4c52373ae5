// Substituto mínimo das fábricas nativas e das consultas paginadas do framework Solribex.
using System.IO.Ports;

namespace Solribex.Framework.Infraestrutura.Native
{
    /// <summary>Lista as portas seriais do equipamento.</summary>
    public class SerialPortFactory
    {
        public string[] GetPortNames() => SerialPort.GetPortNames();
    }
}

namespace Solribex.Framework.Modelo.Consulta
{
    /// <summary>Uma página do resultado de uma consulta paginada.</summary>
    public class PaginaResultado<T>(IEnumerable<T> itens)
    {
        public IEnumerable<T> Itens { get; } = itens.ToArray();
    }
}
