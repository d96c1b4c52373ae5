/*
 * Shows the hole-marker controller's working width and GPS-to-sensor offsets on a configuration
 * screen, and provides back and save commands. The values are loaded once at construction and
 * reloaded whenever the application model reports a new Controlador. The width is the sum of the
 * work session's section widths, and the X and Y offsets are copied from the session's
 * displacement. ReiniciarControlador finalizes the controller, waits for the monitored working
 * device to clear, then initializes it again. It needs SetMonitorDispositivos to have been called
 * first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloOperacao.DispositivosTrabalhando;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;


namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;

public partial class ModeloApresentacaoConfiguracaoMarcadorDeCovas : PresentationModelBase<Void, Void>
{
   private readonly Bus bus;
   private readonly MessageDialog messageDialog;
   /// <summary>
   /// Stays null until SetMonitorDispositivos is called, and ReiniciarControlador returns without
   /// doing anything while it is null.
   /// </summary>
   private MonitorDispositivos? monitorDispositivos;
   private ICommand comandoSalvar;
   private ICommand comandoVoltar;
   private Metre larguraDoTrabalho;
   private Metre metreGpsAteOSensorX;
   private Metre metreGpsAteOSensorY;

   public ModeloApresentacaoConfiguracaoMarcadorDeCovas(Bus bus, NavigationController navigationController, MessageDialog messageDialog, 
       ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
   {
      this.bus = bus;
      NavigationController = navigationController;
      this.messageDialog = messageDialog;
      
      ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
      // The handler is subscribed first and then called once by hand with the Controlador property
      // name, so the current values load right away instead of staying at their defaults until the
      // controller changes.
      ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.PropertyChanged += OnModeloApresentacaoControladorPropriedadeAlterada;
      OnModeloApresentacaoControladorPropriedadeAlterada(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador)));

      ComandoVoltar = new SynchronizedCommand(FuncaoVoltar);
      ComandoSalvar = new SynchronizedCommand(FuncaoSalvar);
   }
   public ICommand ComandoSalvar
   {
      get => comandoSalvar;
      set
      {
         // Assigning the same command again raises no PropertyChanged notification.
         if (Equals(comandoSalvar, value))
            return;

         comandoSalvar = value;
         OnPropertyChanged(nameof(ComandoSalvar));
      }
   }

   public ICommand ComandoVoltar
   {
      get => comandoVoltar;
      set
      {
         if (Equals(comandoVoltar, value))
            return;

         comandoVoltar = value;
         OnPropertyChanged(nameof(ComandoVoltar));
      }
   }

   public NavigationController NavigationController { get; }
   public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas { get;  }
   
   public Metre LarguraDoTrabalho
   {
      get => larguraDoTrabalho;
      set
      {
         // The setters for the width and offsets only notify when the new Metre differs from the
         // stored one.
         if (larguraDoTrabalho == value)
            return;

         larguraDoTrabalho = value;
         OnPropertyChanged(nameof(LarguraDoTrabalho));
      }
   }
   public Metre MetreGpsAteOSensorX
   {
      get => metreGpsAteOSensorX;
      set
      {
         if (metreGpsAteOSensorX == value)
            return;

         metreGpsAteOSensorX = value;
         OnPropertyChanged(nameof(MetreGpsAteOSensorX));
      }
   }
   public Metre MetreGpsAteOSensorY
   {
      get => metreGpsAteOSensorY;
      set
      {
         if (metreGpsAteOSensorY == value)
            return;

         metreGpsAteOSensorY = value;
         OnPropertyChanged(nameof(MetreGpsAteOSensorY));
      }
   }
   /// <summary>
   /// Must be called before ReiniciarControlador can take any effect.
   /// </summary>
   public void SetMonitorDispositivos(MonitorDispositivos monitor)
   {
      monitorDispositivos = monitor;
   }
   protected override Task OnRunStarting(Void input)
   {
      return Task.CompletedTask;
   }

   protected override Task OnRunFinishing()
   {
      return Task.CompletedTask;
   }

   private async void FuncaoVoltar()
   {
      // Removes this presentation model from the navigation stack.
      await NavigationController.PopAsync(this).WithSync();
   }
   private void OnModeloApresentacaoControladorPropriedadeAlterada(object? sender, PropertyChangedEventArgs e)
   {
      // Other property changes are ignored, and a null controller leaves the previously shown
      // values in place.
      if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador))
         return;

      if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador == null)
         return;

      // The sections' widths are added up, so sections of 1.5 m and 2.0 m give 3.5 m. An empty
      // section list sums to 0.
      var larguraTotal = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
      LarguraDoTrabalho = new Metre(larguraTotal);

      MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
      MetreGpsAteOSensorY = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
   }

   private async Task ReiniciarControlador()
   {
      if (monitorDispositivos == null)
         return;

      // Finalizing comes first, and the loop below then waits until the monitor no longer reports
      // a selected working device.
      ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.ComandoFinalizar.Execute(null);

      var cont = 0;
      while (monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado != null)
      {
         // Each pass waits 500 ms, so ten passes give the device about five seconds to clear.
         await Task.Delay(500).NoSync();
         cont += 1;

         // On the tenth pass with a device still selected, the user is alerted, and then this
         // model is finished and the process exits.
         if (cont >= 10)
         {
            await messageDialog.ShowAsync(
               "Erro trocando largura fechando aplicação",
               "Erro",
               EventLevel.Alert
            ).WithSync();
            
            // Finishing is awaited before Environment.Exit, so the alert and finish both complete
            // before the process ends.
            await Finish(Void.Value).WithSync();
            Environment.Exit(0);
         }

      }

      // Initializing is only reached once Selecionado has become null.
      ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.ComandoInicializar.Execute(null);
   }
}
