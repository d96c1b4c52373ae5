using System.ComponentModel;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda.Configuracao;

public partial class ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda
{
    /// <summary>
    /// Liga a troca de indicadores do modelo de aplicação ao relatório e carrega os indicadores atuais.
    /// </summary>
    private void CarregarRelatorioIndicadores()
    {
        // Removing before adding keeps a single subscription however often this runs, since
        // removing a handler that is not attached does nothing.
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged -= Indicadores_PropertyChanged;
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged += Indicadores_PropertyChanged;
        // Feeds the current indicators through the handler right away.
        Indicadores_PropertyChanged(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores)));
    }
}
