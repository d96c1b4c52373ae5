// Substituto mínimo da tela do shell do terminal que escolhe a configuração do aplicativo.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo;

public enum TipoAplicativo
{
    Silvicultura,
}

public record ConfiguracaoAplicativo(IdentidadeConfiguracaoAplicativo Identidade, string Nome);

// Configurações disponíveis no cadastro para um tipo de aplicativo.
public record ObterConfiguracoesAplicativo(TipoAplicativo TipoAplicativo) : IMessage<ConfiguracaoAplicativo[]>;

/// <summary>
/// Lista as configurações de um tipo de aplicativo e grava a escolhida como
/// ConfiguracaoPadrao do DispositivoAplicativo do dispositivo da sessão.
/// </summary>
public class ModeloApresentacaoSelecaoConfiguracao : PresentationModelBase<TipoAplicativo, Void>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;

    public ModeloApresentacaoSelecaoConfiguracao(Bus bus, MessageDialog messageDialog)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
    }

    public ConfiguracaoAplicativo[] Configuracoes
    {
        get;
        private set
        {
            field = value;
            OnPropertyChanged();
        }
    } = [];

    protected override async Task OnRunStarting(TipoAplicativo input)
    {
        Configuracoes = await bus.Send(new ObterConfiguracoesAplicativo(input)).WithSync();
    }

    protected override Task OnRunFinishing() => Task.CompletedTask;

    /// <summary>Grava a configuração de número <paramref name="valor"/> e fecha a tela.</summary>
    public async Task Selecionar(int valor)
    {
        var escolhida = Configuracoes.FirstOrDefault(c => c.Identidade.Valor == valor);
        if (escolhida == null)
        {
            await messageDialog.ShowAsync($"Configuração {valor} inexistente", "Configuração").WithSync();
            return;
        }

        var sessao = await bus.Send(new ObterSessaoDoDispositivo()).WithSync();
        if (!sessao.TryGetValue(out var sessaoDoDispositivo, out var avisoSessao))
        {
            await messageDialog.ShowAsync(avisoSessao.ToString(), "Sessão do dispositivo").WithSync();
            return;
        }

        var dispositivo = sessaoDoDispositivo.Identidade.IdentidadeDispositivo;
        var consulta = await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(bus, dispositivo, dispositivo).WithSync();
        if (!consulta.TryGetValue(out var dispositivoAplicativo, out var aviso))
        {
            await messageDialog.ShowAsync(aviso.ToString(), "Aplicativo do dispositivo").WithSync();
            return;
        }

        dispositivoAplicativo.ConfiguracaoPadrao = escolhida.Identidade;
        aviso = await RepositorioDispositivoAplicativoSilvicultura.Alterar(bus, dispositivo, dispositivoAplicativo).WithSync();
        if (aviso != 0)
        {
            await messageDialog.ShowAsync(aviso.ToString(), "Aplicativo do dispositivo").WithSync();
            return;
        }

        await Finish(Void.Value).WithSync();
    }

    /// <summary>Fecha a tela sem alterar nada.</summary>
    public Task Cancelar() => Finish(Void.Value);
}
