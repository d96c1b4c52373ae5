// Substituto mínimo da tela do shell do terminal que gerencia os trabalhos.
using System.Collections.ObjectModel;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;

public record Trabalho(IdentidadeTrabalho Identidade, string Nome);

// Trabalhos cadastrados no dispositivo.
public record ObterTodosTrabalhos(IdentidadeDispositivo IdentidadeDispositivo) : IMessage<Trabalho[]>;

// Cadastra um novo trabalho no dispositivo.
public record CriarTrabalho(IdentidadeDispositivo IdentidadeDispositivo, string Nome) : IMessage<Trabalho>;

/// <summary>
/// Lista os trabalhos do cadastro, escolhe ou cria um pelo nome e termina com a sua identidade
/// (null quando cancelada).
/// </summary>
public class ModeloApresentacaoGerenciamentoTrabalho : PresentationModelBase<IdentidadeTrabalho, IdentidadeTrabalho>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    private IdentidadeDispositivo identidadeDispositivo;

    public ModeloApresentacaoGerenciamentoTrabalho(Bus bus, MessageDialog messageDialog)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
    }

    public ObservableCollection<Trabalho> Trabalhos { get; } = new();

    /// <summary>O trabalho recebido na entrada (o selecionado até agora), se houver.</summary>
    public Trabalho TrabalhoAtual
    {
        get;
        private set
        {
            field = value;
            OnPropertyChanged();
        }
    }

    protected override async Task OnRunStarting(IdentidadeTrabalho input)
    {
        Trabalhos.Clear();
        TrabalhoAtual = null;
        var sessao = await bus.Send(new ObterSessaoDoDispositivo()).WithSync();
        if (!sessao.TryGetValue(out var sessaoDoDispositivo, out var aviso))
        {
            await messageDialog.ShowAsync(aviso.ToString(), "Sessão do dispositivo").WithSync();
            return;
        }

        identidadeDispositivo = sessaoDoDispositivo.Identidade.IdentidadeDispositivo;
        foreach (var trabalho in await bus.Send(new ObterTodosTrabalhos(identidadeDispositivo)).WithSync())
            Trabalhos.Add(trabalho);
        TrabalhoAtual = Trabalhos.FirstOrDefault(t => Equals(t.Identidade, input));
    }

    protected override Task OnRunFinishing() => Task.CompletedTask;

    /// <summary>Escolhe o trabalho de nome <paramref name="nome"/>, criando-o se não existe, e fecha a tela.</summary>
    public async Task Selecionar(string nome)
    {
        if (identidadeDispositivo == null || string.IsNullOrWhiteSpace(nome))
            return;

        var trabalho = Trabalhos.FirstOrDefault(t => t.Nome == nome);
        if (trabalho == null)
        {
            trabalho = await bus.Send(new CriarTrabalho(identidadeDispositivo, nome)).WithSync();
            Trabalhos.Add(trabalho);
        }

        await Finish(trabalho.Identidade).WithSync();
    }

    /// <summary>Fecha a tela sem escolher trabalho.</summary>
    public Task Cancelar() => Finish(null);
}
