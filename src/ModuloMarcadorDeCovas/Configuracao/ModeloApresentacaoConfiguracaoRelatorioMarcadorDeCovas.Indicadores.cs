using System.ComponentModel;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;

public partial class ModeloApresentacaoConfiguracaoRelatorioMarcadorDeCovas
{
    /// <summary>
    /// Liga a troca de indicadores do modelo de aplicação ao relatório e carrega os indicadores atuais.
    /// </summary>
    private void CarregarRelatorioIndicadores()
    {
        // Removing first keeps the handler attached once even when this runs on every page start.
        // Removing a handler that is not attached does nothing.
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.PropertyChanged -= Indicadores_PropertyChanged;
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.PropertyChanged += Indicadores_PropertyChanged;
        // Loads the indicators already present without waiting for a change.
        Indicadores_PropertyChanged(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores)));
    }
}
