// Ambiente dos testes: a mesma composição do início (example/), com a máquina semeada por example/maquina.json.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo.Aplicativos;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.DependencyInversion;
using Solribex.Maquina.Simulacao;
using Solribex.Presentation.View;

namespace Silvicultura.Testes;

public sealed class Ambiente : IDisposable
{
    public Ambiente(string porta = null)
    {
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "maquina.json"));
        if (porta is not null)
            json = json.Replace("\"COM7\"", $"\"{porta}\"");
        Provider = Composicao.Criar(json, new ControladorModeloApresentacaoAplicativoSilviculturaRegistration());
        Maquina = Obter<MaquinaSimulada>();
        Navegacao = Obter<NavigationController>();
        Obter<MessageDialog>().Saida = Dialogos;
    }

    public IServiceProvider Provider { get; }
    public MaquinaSimulada Maquina { get; }
    public NavigationController Navegacao { get; }
    public StringWriter Dialogos { get; } = new();

    public T Obter<T>() => Provider.GetRequiredService<T>();

    /// <summary>Faz o que o shell faz: resolve o aplicativo e chama Iniciar (a tarefa termina quando a tela inicial sai).</summary>
    public Task Iniciar() => Obter<AplicativoSilvicultura>().Iniciar(CancellationToken.None);

    /// <summary>Espera uma condição das tarefas assíncronas (métodos async void dos modelos).</summary>
    public static async Task Esperar(Func<bool> condicao, int milissegundos = 10000)
    {
        var limite = DateTime.UtcNow.AddMilliseconds(milissegundos);
        while (!condicao())
        {
            Assert.True(DateTime.UtcNow < limite, "a condição esperada não aconteceu a tempo");
            await Task.Delay(10);
        }
    }

    public void Dispose() => (Provider as IDisposable)?.Dispose();
}
