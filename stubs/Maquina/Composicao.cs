// A composição que o shell do terminal faz: o contêiner com o framework, as camadas do produto, a máquina e o aplicativo.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Apresentacao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
namespace Solribex.Maquina.Simulacao;

/// <summary>
/// Monta o contêiner de dependências usado pelo início (Program) e pelos testes.
/// </summary>
public static class Composicao
{
    /// <summary>
    /// Constrói o contêiner e semeia a máquina simulada a partir do JSON de configurações.
    /// </summary>
    /// <param name="configuracaoJson">Conteúdo do arquivo de configurações da máquina (maquina.json).</param>
    /// <param name="aplicativo">O registro do aplicativo carregado (ControladorModeloApresentacaoAplicativoSilviculturaRegistration).</param>
    /// <returns>O provedor de serviços pronto para resolver o aplicativo.</returns>
    public static IServiceProvider Criar(string configuracaoJson, ImmutableContainerBuilder aplicativo)
    {
        var provider = ImmutableContainerBuilder.Build(
            new FrameworkRegistration(),
            new ModeloAplicacaoRegistration(),
            new ApresentacaoRegistration(),
            new MaquinaSimuladaRegistration(),
            aplicativo);

        provider.GetRequiredService<MaquinaSimulada>().Iniciar(configuracaoJson);
        return provider;
    }
}
