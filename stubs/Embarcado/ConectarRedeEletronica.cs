// Substituto mínimo do comando de sessão que liga a rede eletrônica do dispositivo (assembly de mensagens do produto Solribex).
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;

/// <summary>
/// Abre a ligação serial (porta, baudrate) com a rede eletrônica do dispositivo.
/// Desligar: fechar antes a ligação já aberta, se houver.
/// </summary>
public record ConectarRedeEletronica(IdentidadeDispositivo IdentidadeDispositivo, RedeDispositivo Rede, string Porta, uint Baudrate, bool Desligar)
    : IMessage<AvisosSessaoDoDispositivo>;
