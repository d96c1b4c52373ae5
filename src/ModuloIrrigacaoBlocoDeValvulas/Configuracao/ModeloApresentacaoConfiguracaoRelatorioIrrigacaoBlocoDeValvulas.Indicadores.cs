using System.ComponentModel;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas.Configuracao;

public partial class ModeloApresentacaoConfiguracaoRelatorioIrrigacaoBlocoDeValvulas
{
    /// <summary>
    /// Liga a troca de indicadores do modelo de aplicação ao relatório e carrega os indicadores atuais.
    /// </summary>
    private void CarregarRelatorioIndicadores()
    {
        // Removing before adding keeps exactly one handler however many times the report loads.
        // The direct call that follows fills the indicators without waiting for a change.
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.PropertyChanged -= Indicadores_PropertyChanged;
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.PropertyChanged += Indicadores_PropertyChanged;
        Indicadores_PropertyChanged(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores)));
    }
}
