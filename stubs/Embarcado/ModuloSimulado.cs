// Substituto mínimo das mensagens de componentes simulados da eletrônica embarcada (assembly de mensagens do produto Solribex).
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado
{
    /// <summary>Resposta dos comandos de componentes simulados; Nenhum e Sucesso são o mesmo valor.</summary>
    public enum AvisosComponenteSimulado
    {
        Nenhum = 0,
        Sucesso = Nenhum,
        ComponenteInexistente,
    }

    /// <summary>Tabela comum ao aplicativo e à eletrônica: cada componente simulado tem uma identidade fixa e distinta.</summary>
    public static class FabricaIdentidadeComponente
    {
        public enum SensorDigitalDePosicaoSimulado
        {
            Posicao = 1,
            SensorDigitalDePosicaoAtividadeDesligada = 2,
            SensorDigitalDePosicao01Overflow = 3,
        }

        public enum MarcadorDePosicaoSimulado
        {
            MarcadorPosicao1 = 1,
            SimuladorMarcadorDePosicao = 2,
        }

        public enum IrrigadorDeMudaSimulado
        {
            IrrigadorDeMuda1 = 1,
            IrrigadorDeMuda01OverReady = 2,
        }

        public enum SaidaTransistorSimulada
        {
            SaidaTransistor1 = 1,
        }

        // Faixas separadas por família: 1xx sensores digitais, 2xx marcadores, 3xx irrigadores, 4xx saídas.
        public static IdentidadeComponente IdetidadeComponente(SensorDigitalDePosicaoSimulado componente) => new(100 + (int)componente);

        public static IdentidadeComponente IdetidadeComponente(MarcadorDePosicaoSimulado componente) => new(200 + (int)componente);

        public static IdentidadeComponente IdetidadeComponente(IrrigadorDeMudaSimulado componente) => new(300 + (int)componente);

        public static IdentidadeComponente IdetidadeComponente(SaidaTransistorSimulada componente) => new(400 + (int)componente);
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico
{
    /// <summary>
    /// Configura o sensor de posição preciso simulado. Cada construtor preenche uma parte:
    /// posição inicial, velocidades, ou as entradas analógicas dos eixos Y e X
    /// (sem posição nem velocidades é o terceiro; entradas nulas merecem um aviso, não uma exceção).
    /// </summary>
    public class AlterarSensorPosicaoPrecisoAnalogico : IMessage<AvisosComponenteSimulado>
    {
        public AlterarSensorPosicaoPrecisoAnalogico(IdentidadeDispositivo identidadeDispositivo, Position2D posicaoInicial)
        {
            IdentidadeDispositivo = identidadeDispositivo;
            PosicaoInicial = posicaoInicial;
        }

        public AlterarSensorPosicaoPrecisoAnalogico(IdentidadeDispositivo identidadeDispositivo, KilometrePerHour velocidadeLinear, ArcDegreePerSecond velocidadeAngular)
        {
            IdentidadeDispositivo = identidadeDispositivo;
            VelocidadeLinear = velocidadeLinear;
            VelocidadeAngular = velocidadeAngular;
        }

        public AlterarSensorPosicaoPrecisoAnalogico(IdentidadeDispositivo identidadeDispositivo, IdentidadeComponente entradaAnalogicaEixoY, IdentidadeComponente entradaAnalogicaEixoX)
        {
            IdentidadeDispositivo = identidadeDispositivo;
            EntradaAnalogicaEixoY = entradaAnalogicaEixoY;
            EntradaAnalogicaEixoX = entradaAnalogicaEixoX;
        }

        public IdentidadeDispositivo IdentidadeDispositivo { get; }

        public Position2D? PosicaoInicial { get; }

        public KilometrePerHour? VelocidadeLinear { get; }

        public ArcDegreePerSecond? VelocidadeAngular { get; }

        public IdentidadeComponente EntradaAnalogicaEixoY { get; }

        public IdentidadeComponente EntradaAnalogicaEixoX { get; }
    }

    /// <summary>Cria ou habilita uma saída a transistor simulada.</summary>
    public record AlterarSaidaTransistorManual(
        IdentidadeDispositivo IdentidadeDispositivo,
        bool EstaHabilitado,
        FabricaIdentidadeComponente.SaidaTransistorSimulada ComponenteSimulado,
        StatusSaidaTransistor Status) : IMessage<AvisosComponenteSimulado>;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao
{
    /// <summary>Cria ou habilita um sensor digital de posição simulado; cada envio é também uma leitura a publicar.</summary>
    public record AlterarSensorDigitalDePosicaoManual(
        IdentidadeDispositivo IdentidadeDispositivo,
        bool EstaHabilitado,
        FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado ComponenteSimulado,
        StatusSensorDigitalDePosicao Status) : IMessage<AvisosComponenteSimulado>;

    /// <summary>Cria ou habilita um marcador de posição simulado; cada envio é também um disparo a publicar.</summary>
    public record AlterarMarcadorDePosicaoManual(
        IdentidadeDispositivo IdentidadeDispositivo,
        bool EstaHabilitado,
        FabricaIdentidadeComponente.MarcadorDePosicaoSimulado ComponenteSimulado,
        StatusMarcadorDePosicao Status) : IMessage<AvisosComponenteSimulado>;

    /// <summary>Cria ou habilita um irrigador de muda simulado; cada envio é também um estado de válvula a publicar.</summary>
    public record AlterarIrrigadorDeMudaManual(
        IdentidadeDispositivo IdentidadeDispositivo,
        bool EstaHabilitado,
        FabricaIdentidadeComponente.IrrigadorDeMudaSimulado ComponenteSimulado,
        StatusIrrigadorDeMuda Status) : IMessage<AvisosComponenteSimulado>;
}
