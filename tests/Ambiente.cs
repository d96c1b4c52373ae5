// Ambiente dos testes: a mesma composição do início (example/), com a máquina semeada por example/maquina.json.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo.Aplicativos;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.DependencyInversion;
using Solribex.Maquina.Simulacao;
using Solribex.Presentation.View;

namespace Silvicultura.Testes;

public sealed class Ambiente : IDisposable
{
    public Ambiente(string porta = null)
    {
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "maquina.json"));
        // Only when a port is given. Every quoted "COM7" in the seed JSON is replaced, so the seed
        // must spell the port exactly that way.
        if (porta is not null)
            json = json.Replace("\"COM7\"", $"\"{porta}\"");
        Provider = Composicao.Criar(json, new ControladorModeloApresentacaoAplicativoSilviculturaRegistration());
        Maquina = Obter<MaquinaSimulada>();
        Navegacao = Obter<NavigationController>();
        // Dialogs are written here so tests can assert on their text instead of a screen.
        Obter<MessageDialog>().Saida = Dialogos;
    }

    public IServiceProvider Provider { get; }
    public MaquinaSimulada Maquina { get; }
    public NavigationController Navegacao { get; }
    public StringWriter Dialogos { get; } = new();

    public T Obter<T>() => Provider.GetRequiredService<T>();

    /// <summary>Faz o que o shell faz: resolve o aplicativo e chama Iniciar (a tarefa termina quando a tela inicial sai).</summary>
    public Task Iniciar() => Obter<AplicativoSilvicultura>().Iniciar(CancellationToken.None);

    /// <summary>O modelo no topo da navegação, quando chegar.</summary>
    public async Task<T> Topo<T>()
    {
        await Esperar(() => Navegacao.Topo is T);
        return (T)Navegacao.Topo;
    }

    /// <summary>
    /// Como o operador, do início: BtnConfiguracao → configuração N → (antes) → BtnNavegacao → um trabalho → o módulo,
    /// com o controlador iniciado.
    /// </summary>
    public async Task<T> AbrirModulo<T>(int configuracao, Action<Ambiente> antes = null) where T : ModeloApresentacaoConfiguracaoSilvicultura
    {
        // Not awaited: the task only ends when the home screen leaves, which would block the whole
        // walk.
        _ = Iniciar();
        var inicial = await Topo<ModeloApresentacaoTelaInicialSilvicultura>();
        inicial.BtnConfiguracao.Execute(null);
        await (await Topo<ModeloApresentacaoSelecaoConfiguracao>()).Selecionar(configuracao);
        // antes runs after the configuration is saved and the home screen is back, but before the
        // module and its controller exist. Tests use it for anything that must be in place before
        // the controller starts.
        await Esperar(() => Navegacao.Topo == inicial);
        antes?.Invoke(this);
        inicial.BtnNavegacao.Execute(null);
        await (await Topo<ModeloApresentacaoGerenciamentoTrabalho>()).Selecionar("Talhão 1");
        var modulo = await Topo<T>();
        // Returns only once the controller is started, so callers need no wait of their own.
        await Esperar(() => modulo.ModeloAplicacaoControladorSilvicultura.Controlador != null);
        return modulo;
    }

    /// <summary>Espera uma condição das tarefas assíncronas (métodos async void dos modelos).</summary>
    public static async Task Esperar(Func<bool> condicao, int milissegundos = 10000)
    {
        // The condition is checked before any delay, so one that is already true returns at once.
        // Otherwise it polls every 10 ms and fails the test at the deadline instead of hanging.
        var limite = DateTime.UtcNow.AddMilliseconds(milissegundos);
        while (!condicao())
        {
            Assert.True(DateTime.UtcNow < limite, "a condição esperada não aconteceu a tempo");
            await Task.Delay(10);
        }
    }

    /// <summary>
    /// The provider is disposed only if it implements IDisposable.
    /// </summary>
    public void Dispose() => (Provider as IDisposable)?.Dispose();
}
