// Substituto mínimo do contrato do shell do terminal para o aplicativo de Silvicultura.
namespace Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo.Aplicativos;

/// <summary>Ponto de entrada que o shell resolve e chama para abrir o aplicativo.</summary>
public interface AplicativoSilvicultura
{
    Task Iniciar(CancellationToken cancellationToken);
}
