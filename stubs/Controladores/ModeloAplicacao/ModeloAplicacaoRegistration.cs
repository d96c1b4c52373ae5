// Substituto mínimo do registro de DI da camada de modelo de aplicação do produto (um singleton por controlador).
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;

namespace Solribex.Maquina.Controladores.ModeloAplicacao;

public sealed class ModeloAplicacaoRegistration : ImmutableContainerBuilder
{
    public ModeloAplicacaoRegistration() : base(
    [
        CreateSingleton<ModeloAplicacaoControladorSilviculturaSensorDeMuda>(),
        CreateSingleton<ModeloAplicacaoControladorSilviculturaMarcadorDeCovas>(),
        CreateSingleton<ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas>(),
        CreateSingleton<ModeloAplicacaoControladorSilviculturaSubsolagem>(),
    ])
    {
    }
}
