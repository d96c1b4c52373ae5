// Substituto mínimo das mensagens gerais de componentes da eletrônica embarcada (assembly de mensagens do produto Solribex).
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens;

public enum AvisosComponente
{
    NenhumAviso = 0,
    DispositivoNaoConectado,
}

/// <summary>Consulta todos os componentes conectados de um tipo.</summary>
public record ObterTodosComponentesConectados(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoComponente IdentidadeTipoComponente)
    : IMessage<Result<Componente[], AvisosComponente>>;

/// <summary>Tipos de componente que o aplicativo consulta; a eletrônica marca seus componentes com os mesmos.</summary>
public static class FabricaIdentidadeTipoComponente
{
    public static IdentidadeTipoComponente EntradaAnalogica { get; } = new(1);

    public static IdentidadeTipoComponente SensorPosicaoPreciso { get; } = new(2);
}
