using System.ComponentModel;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura.Utils;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Void = Solribex.Void;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas;

/// <summary>
/// Classe do controlador de silvicultura de irrigação de bloco de válvulas
/// </summary>
public class ModeloApresentacaoConfiguracaoOpcaoIrrigacaoBlocoDeValvulas : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Classe do controlador de silvicultura de irrigação de bloco de válvulas
    /// </summary>
    /// <param name="modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas">Controlador da silvicultura de irrigação de bloco de válvulas</param>
    public ModeloApresentacaoConfiguracaoOpcaoIrrigacaoBlocoDeValvulas(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
    {
        // Subscribing and then calling the handler with the Controlador name shows the current
        // width and offset right away.
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.PropertyChanged += OnModeloApresentacaoControladorPropriedadeAlterada;
        OnModeloApresentacaoControladorPropriedadeAlterada(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador)));
    }

    /// <summary>
    /// Modelo de aplicação do controlador silvicultura de irrigação de bloco de válvula
    /// </summary>
    public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
    {
        get;
    }

    private Metre larguraDoTrabalho;

    /// <summary>
    /// Largura de trabaho do equipamento
    /// </summary>
    public Metre LarguraDoTrabalho
    {
        get => larguraDoTrabalho;
        set
        {
            if (larguraDoTrabalho == value) return;
            larguraDoTrabalho = value;
            OnPropertyChanged(nameof(LarguraDoTrabalho));
        }
    }

    private Metre metreGpsAteOSensorX;

    /// <summary>
    /// Metro gps até o sensor X
    /// </summary>
    public Metre MetreGpsAteOSensorX
    {
        get => metreGpsAteOSensorX;
        set
        {
            if (metreGpsAteOSensorX == value) return;
            metreGpsAteOSensorX = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorX));
        }
    }

    private Metre metreGpsAteOSensorY;

    /// <summary>
    /// Metro gps até o sensor Y
    /// </summary>
    public Metre MetreGpsAteOSensorY
    {
        get => metreGpsAteOSensorY;
        set
        {
            if (metreGpsAteOSensorY == value) return;
            metreGpsAteOSensorY = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorY));
        }
    }

    /// <summary>
    /// Executa ao iniciar o acesso
    /// </summary>
    /// <param name="input">Input</param>
    /// <returns>Task de inicialização</returns>
    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Executa quando o acesso fechar
    /// </summary>
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Chama os eventos OnPropertyChanged da classe base - ModeloAplicacaoControladorSilvicultura
    /// </summary>
    /// <param name="sender">Objeto que envia</param>
    /// <param name="e">Argumento do retorno</param>
    private void OnModeloApresentacaoControladorPropriedadeAlterada(object sender,       PropertyChangedEventArgs e)
    {
        // Only a change of Controlador refreshes the values. With no controller the last values
        // stay on screen.
        if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador)) return;

        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null) return;

        // The work width is the sum of all section widths. For example, sections of 1.5 m and 2.0
        // m give 3.5 m.
        var largura = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);

        LarguraDoTrabalho = new Metre(largura);
        // The offset is only read here. This model never writes it back.
        MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
        MetreGpsAteOSensorY = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
    }
}
