// Ocultar o menu antes dos 5 s encerra a espera em segundo plano de cada navegação.
// Mede o tempo de CPU do processo: roda sozinho, depois dos outros testes.
using System.Diagnostics;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado;

namespace Silvicultura.Testes;

/// <summary>
/// Parallelization is off so that other tests' CPU use does not count in this test's measurement.
/// </summary>
[CollectionDefinition(nameof(MenuVistaTests), DisableParallelization = true)]
public class SemParalelismo;

[Collection(nameof(MenuVistaTests))]
public class MenuVistaTests
{
    [Fact]
    public async Task ExibirMenuVista_OcultadoAntesDe5s_NenhumLacoFicaGirando()
    {
        using var ambiente = new Ambiente();
        var navegacoes = new Action<bool>[]
        {
            v => ambiente.Obter<ModuloApresentacaoNavegacaoSensorDeMuda>().ExibirMenuVista = v,
            v => ambiente.Obter<ModuloApresentacaoNavegacaoSensorDeMudaSimulado>().ExibirMenuVista = v,
            v => ambiente.Obter<ModuloApresentacaoNavegacaoMarcadorDeCovas>().ExibirMenuVista = v,
            v => ambiente.Obter<ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas>().ExibirMenuVista = v,
        };
        // As quatro esperas em segundo plano começam já (sem esperar o pool criar threads).
        ThreadPool.GetMinThreads(out var threads, out var portas);
        // Only raises the minimum, never lowers it.
        ThreadPool.SetMinThreads(Math.Max(threads, 8), portas);
        // O operador abre o menu e o fecha antes dos 5 s, várias vezes, nas quatro navegações.
        for (var i = 0; i < 20; i++)
        {
            // Each round is 100 ms shown and 50 ms hidden. That is well under 5 s, and 20 rounds
            // start 80 waits.
            Array.ForEach(navegacoes, exibir => exibir(true));
            await Task.Delay(100);
            Array.ForEach(navegacoes, exibir => exibir(false));
            await Task.Delay(50);
        }

        // Um laço que gira sozinho gasta um núcleo inteiro; parado, o processo quase não usa CPU.
        var processo = Process.GetCurrentProcess();
        var antes = processo.TotalProcessorTime;
        await Task.Delay(1000);
        processo.Refresh();
        // Over 1 s, a loop spinning on one core would use about 1000 ms of CPU. The 500 ms bound
        // fails on even one such loop.
        Assert.InRange(processo.TotalProcessorTime - antes, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
    }
}
