// Substituto mínimo dos dados e eventos de sensores de posição (GPS) e saídas a transistor da eletrônica embarcada (assembly de mensagens do produto Solribex).
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados
{
    /// <summary>Fonte da posição da máquina.</summary>
    public enum TipoSensorPosicao
    {
        Nenhum = 0,
        AntenaGPS,
        DeadReckoningMotherboard,
        Digital,
        Manual,
        Aplicativo,
        IrrigaMuda,
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Eventos
{
    /// <summary>Publicado a cada leitura da antena GPS do dispositivo: posição e velocidade.</summary>
    public record LeituraGpsAlterada(Position2D Posicao, KilometrePerHour Velocidade);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados
{
    /// <summary>Sensor de posição preciso alimentado pelas entradas analógicas X/Y.</summary>
    public class SensorPosicaoPreciso
    {
        public IdentidadeComponente Identidade { get; set; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor.Dados
{
    /// <summary>Estado de uma saída a transistor (acionamento de válvula); o aplicativo não lê nenhum campo.</summary>
    public class StatusSaidaTransistor
    {
    }
}
