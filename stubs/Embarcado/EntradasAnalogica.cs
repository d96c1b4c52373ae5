// Substituto mínimo das mensagens, dados e eventos de entradas analógicas da eletrônica embarcada (assembly de mensagens do produto Solribex).
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica
{
    public enum AvisosEntradaAnalogica
    {
        NenhumAviso = 0,
        EntradaInexistente,
    }

    /// <summary>Consulta uma entrada analógica (identidade, configuração e última leitura).</summary>
    public record ObterEntradaAnalogica(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeComponente IdentidadeComponente)
        : IMessage<Result<EntradaAnalogica, AvisosEntradaAnalogica>>;

    /// <summary>Aplica uma configuração a uma entrada analógica.</summary>
    public record ConfigurarEntradaAnalogica(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeComponente IdentidadeComponente, ConfiguracaoEntradaAnalogica Configuracao)
        : IMessage<AvisosEntradaAnalogica>;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Dados
{
    /// <summary>Retrato de uma entrada analógica.</summary>
    public class EntradaAnalogica
    {
        public IdentidadeComponente Identidade { get; set; }

        public ConfiguracaoEntradaAnalogica Configuracao { get; set; }

        public StatusEntradaAnalogica Status { get; set; }
    }

    /// <summary>Configuração de uma entrada analógica; o aplicativo só a compara por referência.</summary>
    public class ConfiguracaoEntradaAnalogica
    {
    }

    /// <summary>Última leitura de uma entrada analógica.</summary>
    public class StatusEntradaAnalogica
    {
        public double Valor { get; set; }

        public SolribexEpochDateTime Data { get; set; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Eventos
{
    /// <summary>Publicado a cada nova leitura de uma entrada analógica.</summary>
    public record StatusEntradaAnalogicaAlterado(IdentidadeComponente IdentidadeComponente, StatusEntradaAnalogica StatusEntradaAnalogica);
}
