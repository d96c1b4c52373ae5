/*
 * Starts the silviculture application by pushing its initial-screen presenter onto navigation. The
 * presenter is built from the factory once, in the constructor, and Iniciar only pushes that
 * already-built instance.
 */
using Solribex.Presentation.View;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura;

/// <summary>
/// Implementa o Aplicativo de Silvicultura
/// </summary>
public class AplicativoSilviculturaStartup :  Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo.Aplicativos.AplicativoSilvicultura
{
    #region SERVICOS

    /// <summary>
    /// Used only by Iniciar to push the initial screen.
    /// </summary>
    private readonly NavigationController navigationController; 
    private readonly PresenterBase<ModeloApresentacaoTelaInicialSilvicultura, Void, Void> apresentacaoTelaInicialSilvicultura;

    #endregion

    #region CONSTRUTORES

    /// <summary>
    /// Cria Instancia
    /// </summary>
    public AplicativoSilviculturaStartup(NavigationController navigationController, Factory<PresenterBase<ModeloApresentacaoTelaInicialSilvicultura, Void, Void>> fabricaApresentacaoTelaInicialSilvicultura)
    {
        this.navigationController = navigationController;
        // Create runs once here, so repeated Iniciar calls push the same presenter instance.
        this.apresentacaoTelaInicialSilvicultura = fabricaApresentacaoTelaInicialSilvicultura.Create();
    }

    #endregion

    #region METODOS

    /// <summary>
    /// The cancellationToken is not passed on; the returned task is PushAsync's own task.
    /// </summary>
    public Task Iniciar(CancellationToken cancellationToken)
    {
        return navigationController.PushAsync(apresentacaoTelaInicialSilvicultura);
    }

    #endregion
}
