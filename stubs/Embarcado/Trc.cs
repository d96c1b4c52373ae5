// Substituto mínimo das mensagens, dados e eventos de controle das placas TRC (microcontroladores) da eletrônica embarcada (assembly de mensagens do produto Solribex).
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados;

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle
{
    public enum AvisosTrcControle
    {
        NenhumAviso = 0,
        MicrocontroladorInexistente,
    }

    /// <summary>Lista as placas TRC do dispositivo.</summary>
    public record ObterTodasTrcControle(IdentidadeDispositivo IdentidadeDispositivo)
        : IMessage<Result<TrcControle[], AvisosTrcControle>>;

    /// <summary>Aplica uma configuração de controle a um microcontrolador TRC.</summary>
    public record ConfigurarTrcControle(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeMicrocontrolador IdentidadeMicrocontrolador, ConfiguracaoTrcControle Configuracao)
        : IMessage<AvisosTrcControle>;
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados
{
    public record IdentidadeMicrocontrolador(int Valor);

    /// <summary>Perfil de controle que a placa TRC executa.</summary>
    public record IdentidadeTrcControle(IdentidadeTrcControle.Tipo Valor)
    {
        public enum Tipo
        {
            Nenhum = 0,
            ControladorSimuladoParaTestesCOM1ProximoSerial,
        }
    }

    public class ConfiguracaoTrcControle
    {
        public IdentidadeTrcControle Identidade { get; set; }
    }

    /// <summary>Uma placa TRC: o microcontrolador e a configuração atual.</summary>
    public class TrcControle(IdentidadeMicrocontrolador identidadeMicrocontrolador, ConfiguracaoTrcControle configuracao)
    {
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;

        public ConfiguracaoTrcControle Configuracao { get; } = configuracao;
    }
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Eventos
{
    /// <summary>Publicado quando a configuração de uma placa TRC muda.</summary>
    public record TrcControleAlterada(TrcControle TrcControle);
}
