using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;

namespace Silvicultura.Testes;

public class InicioTests
{
    [Fact]
    public async Task Iniciar_DeixaATelaInicialNoTopoComASessaoLida()
    {
        using var ambiente = new Ambiente();
        _ = ambiente.Iniciar();

        var tela = Assert.IsType<ModeloApresentacaoTelaInicialSilvicultura>(ambiente.Navegacao.Topo);
        tela.ObterStrings();
        await Ambiente.Esperar(() => tela.NomeOperador == "Ana Souza");
        Assert.Equal("Trator Florestal 01", tela.NomeSilvicultura);
    }
}
