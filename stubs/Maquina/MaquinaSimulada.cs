// Substituto simples da máquina (eletrônica + cadastro) atrás do Bus, com estado em memória.
using Solribex.Framework.Aplicacao.Messaging;

namespace Solribex.Maquina.Simulacao;

/// <summary>
/// A máquina vista pelo aplicativo: o cadastro (sessão, operadores, veículos, trabalhos, dispositivos)
/// e a eletrônica (rede serial, componentes simulados, alarmes). Responde às mensagens do Bus a partir
/// das entradas e do estado em memória; publica no Bus os eventos da eletrônica.
/// </summary>
public sealed partial class MaquinaSimulada : IDisposable
{
    private readonly Bus bus;

    // Uma resposta por vez: os relatos periódicos da eletrônica rodam em outra thread.
    private readonly object trava = new();

    public MaquinaSimulada(Bus bus)
    {
        this.bus = bus;
    }

    /// <summary>As configurações lidas em Iniciar.</summary>
    public ConfiguracaoMaquina Configuracao { get; private set; }

    /// <summary>Semeia o cadastro e a eletrônica a partir do JSON e registra os tratadores no Bus.</summary>
    public void Iniciar(string configuracaoJson)
    {
        Configuracao = ConfiguracaoMaquina.Ler(configuracaoJson);
        SemearCadastro();
        SemearEletronica();
        RegistrarCadastro();
        RegistrarEletronica();
    }

    // Registra um tratador que responde sob a trava.
    private void Registrar<TMensagem, TResposta>(Func<TMensagem, TResposta> tratador)
        where TMensagem : IMessage<TResposta>
    {
        bus.RegisterHandler<TMensagem, TResposta>(mensagem =>
        {
            lock (trava)
            {
                return tratador(mensagem);
            }
        });
    }

    // Publica um evento da eletrônica; os assinantes já rodam aqui (o Bus os chama em ordem).
    // A resposta ao comando não depende de quem escuta, como na eletrônica real.
    private void Publicar<TEvento>(TEvento evento)
    {
        _ = bus.Publish(evento);
    }

    public void Dispose()
    {
        Desconectar();
    }
}
