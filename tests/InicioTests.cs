/*
 * Starts the application from the shell's entry point and checks what the start screen reads from
 * the session. It then drives the example console Tela through a scripted sequence of commands and
 * checks the text it prints. Both tests leave Iniciar running and observe its effects, because its
 * task only ends when the start screen leaves.
 */
using System.Globalization;
using Silvicultura.Exemplo;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;

namespace Silvicultura.Testes;

public class InicioTests
{
    [Fact]
    public async Task Iniciar_DeixaATelaInicialNoTopoComASessaoLida()
    {
        using var ambiente = new Ambiente();
        _ = ambiente.Iniciar();

        // The start screen is checked without waiting, so it must already be on top when Iniciar
        // returns its pending task.
        var tela = Assert.IsType<ModeloApresentacaoTelaInicialSilvicultura>(ambiente.Navegacao.Topo);
        // The strings are requested first and then polled, because the operator name comes from
        // the session asynchronously.
        tela.ObterStrings();
        await Ambiente.Esperar(() => tela.NomeOperador == "Ana Souza");
        Assert.Equal("Trator Florestal 01", tela.NomeSilvicultura);
    }

    [Fact]
    public async Task Console_AbrirRelatorioOCarrega_ItensPelasPropriedades_CaminhoLido()
    {
        using var ambiente = new Ambiente();
        // Console output and the current culture are swapped for the run and restored in finally,
        // so the printed text does not depend on the machine and no later test inherits the
        // change.
        var (saida, console, cultura) = (new StringWriter(), Console.Out, CultureInfo.CurrentCulture);
        Console.SetOut(saida);
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        try
        {
            _ = ambiente.Iniciar();
            // Each script line is one command: configuration 3, the work "Gleba B" (created if it
            // is missing), alarms 1, 4 and 7, the report, and then a property path whose value is
            // printed.
            await new Tela(ambiente.Provider).Executar(new StringReader(string.Join('\n', "BtnConfiguracao", "Selecionar 3", "BtnNavegacao",
                "Selecionar Gleba B", "alarme 1", "alarme 4", "alarme 7", "abrir Relatorio", "ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Status")));
        }
        finally
        {
            Console.SetOut(console);
            CultureInfo.CurrentCulture = cultura;
        }

        // Cada ocorrência vem completa e resumida; o alarme 7 não está no catálogo.
        var texto = saida.ToString();
        Assert.Contains("ListaBibliotecaAlarmes = [4] IdentidadeAlarme = IdentidadeAlarme { Valor = 1 }, TipoAlarme = \"Sensor de muda desconectado\", ", texto);
        Assert.Contains("IdentidadeAlarme = IdentidadeAlarme { Valor = 4 }, TipoAlarme = \"Sinal de GPS perdido\", ", texto);
        Assert.Contains("ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Status = True", texto);
    }
}
