// Substituto mínimo dos dados e eventos de sensores digitais, marcadores e irrigadores da eletrônica embarcada (assembly de mensagens do produto Solribex).
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados
{
    /// <summary>Uma leitura do sensor digital de posição (muda plantada / marcação de ponto).</summary>
    public class StatusSensorDigitalDePosicao
    {
        public SolribexEpochDateTime Data { get; set; }

        public bool EstaHabilitado { get; set; }

        public Position2D Posicao { get; set; }

        public KilometrePerHour Velocidade { get; set; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Eventos
{
    /// <summary>Publicado a cada nova leitura de um sensor digital de posição.</summary>
    public record StatusSensorDigitalDePosicaoAlterado(IdentidadeComponente IdentidadeComponente, StatusSensorDigitalDePosicao StatusSensorDigitalDePosicao);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados
{
    /// <summary>Um disparo do marcador de posição (cova), do ponto inicial ao final.</summary>
    public class StatusMarcadorDePosicao
    {
        public SolribexEpochDateTime Data { get; set; }

        public bool EstaHabilitado { get; set; }

        public Position2D PosicaoInicial { get; set; }

        public Position2D PosicaoFinal { get; set; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Eventos
{
    /// <summary>Publicado a cada disparo de um marcador de posição.</summary>
    public record StatusMarcadorDePosicaoAlterado(IdentidadeComponente IdentidadeComponente, StatusMarcadorDePosicao StatusMarcadorDePosicao);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados
{
    /// <summary>Estado de uma válvula do irrigador de muda (número 1..10; 0 = nenhuma).</summary>
    public class StatusIrrigadorDeMuda
    {
        public SolribexEpochDateTime Data { get; set; }

        public bool EstaHabilitado { get; set; }

        public byte NumeroDaValvula { get; set; }

        public KilometrePerHour Velocidade { get; set; }

        public Position2D PosicaoInicial { get; set; }

        public Position2D PosicaoFinal { get; set; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Eventos
{
    /// <summary>Publicado a cada mudança de válvula do irrigador de muda.</summary>
    public record StatusIrrigadorDeMudaAlterado(IdentidadeComponente IdentidadeComponente, StatusIrrigadorDeMuda StatusIrrigadorDeMuda);
}
