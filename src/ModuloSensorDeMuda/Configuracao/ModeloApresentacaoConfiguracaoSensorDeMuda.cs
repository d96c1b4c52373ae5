/*
 * Presentation model for the configuration screen of the seedling-sensor controller ("sensor de
 * muda"). It copies the controller's total work width and its GPS-to-sensor offset into editable
 * properties, and recopies them whenever the application model reports a new Controlador. Saving
 * does four things in order: it applies a changed distance parameter, splits a changed width
 * equally across the existing sections, stores a changed offset, and then restarts the controller
 * once if either of the last two was written. If a repository call fails, a dialog is shown; most
 * such failures then finish the screen and end the process. The restart only runs after
 * SetMonitorDispositivos has supplied a monitor.
 */
#nullable enable

using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda.Configuracao;

public class ModeloApresentacaoConfiguracaoSensorDeMuda : PresentationModelBase<Void, Void>
{
	private readonly Bus bus;
	private readonly MessageDialog messageDialog;
	/// <summary>
	/// Stays null until SetMonitorDispositivos is called; while it is null, ReiniciarControlador
	/// returns at once and saved changes are not followed by a restart.
	/// </summary>
	private MonitorDispositivos monitorDispositivos = null!;
	private ICommand comandoSalvar = null!;
	private ICommand comandoVoltar = null!;
	/// <summary>
	/// Holds the total width the user is editing, seeded from the sum of section widths; saving
	/// compares it against that sum again.
	/// </summary>
	private Metre larguraDoTrabalho;
	private Metre metreGpsAteOSensorX;
	private Metre metreGpsAteOSensorY;

	public ModeloApresentacaoConfiguracaoSensorDeMuda(
		Bus bus,
		NavigationController navigationController,
		MessageDialog messageDialog,
		ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
	{
		this.bus = bus;
		NavigationController = navigationController;
		this.messageDialog = messageDialog;
		ComandoVoltar = new SynchronizedCommand(
			FuncaoVoltar,
			SynchronizationBehavior.AutomaticMethodBoolean,
			true);
		ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
		// The handler is subscribed first and then called once by hand. This seeds the editable
		// properties from the Controlador already present; if that Controlador is null, they keep
		// their defaults until a later change event.
		ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged += OnModeloApresentacaoControladorPropriedadeTrocada;
		OnModeloApresentacaoControladorPropriedadeTrocada(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador)));
		ComandoSalvar = new SynchronizedCommand(
			FuncaoSalvar,
			SynchronizationBehavior.AutomaticMethodBoolean,
			true);
	}

	public ICommand ComandoSalvar
	{
		get => comandoSalvar;
		set
		{
			// Skipping equal values avoids raising PropertyChanged needlessly; the Metre setters
			// below use the same guard.
			if (Equals(comandoSalvar, value)) return;
			comandoSalvar = value;
			OnPropertyChanged(nameof(ComandoSalvar));
		}
	}

	public ICommand ComandoVoltar
	{
		get => comandoVoltar;
		set
		{
			if (Equals(comandoVoltar, value)) return;
			comandoVoltar = value;
			OnPropertyChanged(nameof(ComandoVoltar));
		}
	}

	public NavigationController NavigationController { get; }

	public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }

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
	/// Must be called before saving if width or offset changes are meant to restart the controller.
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
		await NavigationController.PopAsync(this).WithSync();
	}

	private void OnModeloApresentacaoControladorPropriedadeTrocada(object? sender, PropertyChangedEventArgs e)
	{
		// Only a change of Controlador reseeds the fields, and a null Controlador leaves the last
		// values in place.
		if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador))
			return;
		if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador == null)
			return;
		
		// The shown width is the sum of all section widths, e.g. three 0.5 m sections give 1.5 m.
		var largura = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
		LarguraDoTrabalho = new Metre(largura);
		MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
		MetreGpsAteOSensorY = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
	}

	private async void FuncaoSalvar()
	{
		// Without an identity and a controller there is nothing to address, so saving does
		// nothing.
		if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade == null ||
		    ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador == null)
			return;

		// The parameter command runs only when the edited Distancia differs from the applied one.
		if (!Equals(ModeloAplicacaoControladorSilviculturaSensorDeMuda.ParametrosEditavel.Distancia, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Parametros.Distancia))
		{
			ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoAlteraParametro.Execute();
		}
		
		var reinicializarSecoes = false;
		// The current offset is read before any write so that the later comparison detects only
		// user edits.
		var x = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
		var y = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
		
		var largura = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
		// A tolerance of 0.01 m ignores rounding. If the sections sum to 1.5 m, an edit to 1.505 m
		// writes nothing, but 1.6 m rebuilds the sections.
		if(Math.Abs(largura - LarguraDoTrabalho.Value) > 0.01)
		{
			var larguras = new Metre[ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Count];
			for (var cont = 0; cont < larguras.Length; cont++)
			{
				// The new width is split evenly over the same number of sections, e.g. 1.6 m over
				// 4 sections gives 0.4 m each.
				larguras[cont] = LarguraDoTrabalho / ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Count;
			}
			var result = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(
				bus,
				ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
				ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
				(IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaSensorDeMuda.IdentidadeTipoControlador.Valor,
				larguras)
				.NoSync();
			// On success there is nothing more to do here. On failure the warnings are shown, the
			// screen finishes and the process exits.
			if (result.TryGetValue(out var dispositivoSecao, out var avisos)) {}
			else
			{
				await messageDialog.ShowAsync(avisos.ToString()!, "Erro Trocando Secoes Fechando Aplicacao").WithSync();
				await Finish(Void.Value).WithSync();
				Environment.Exit(0);
			}
			// The width is marked for a restart, which is deferred so that a later offset change
			// does not trigger a second one.
			reinicializarSecoes = true;
		}

		// Compares against the offset captured before saving, not against the one possibly
		// reloaded by a Controlador change during the awaits.
		if (x != MetreGpsAteOSensorX || y != MetreGpsAteOSensorY)
		{
			var resultDispositivoControlando = await RepositorioDispositivoControlandoSilvicultura.Obter(
				bus,
				ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
				ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
				(IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaSensorDeMuda.IdentidadeTipoControlador.Valor)
				.NoSync();
			if (resultDispositivoControlando.TryGetValue(out var dispositivoControlando, out var avisosDispositivoControlando))
			{
				// The loaded device keeps its other settings; only the offset is replaced with the
				// edited pair.
				dispositivoControlando.Deslocamento = new(MetreGpsAteOSensorX, MetreGpsAteOSensorY);

				var result = await RepositorioDispositivoControlandoSilvicultura.Alterar(
					bus,
					ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
					dispositivoControlando)
					.NoSync();
				// Any result other than Nenhum is a write failure and is treated like a width
				// failure, ending the application.
				if (result != AvisosDispositivoControlando.Nenhum)
				{
					await messageDialog.ShowAsync(result.ToString()!, "Erro Trocando Deslocamento Fechando Aplicacao").WithSync();
					await Finish(Void.Value).WithSync();
					Environment.Exit(0);
				}
				else
					reinicializarSecoes = true;
			}
			else
				await messageDialog.ShowAsync(avisosDispositivoControlando.ToString()!, "Erro Trocando Deslocamento").WithSync();
		}

		// The restart runs once, even when width and offset both changed.
		if (reinicializarSecoes)
		{
			await ReiniciarControlador().NoSync();
		}
	}

	private async Task ReiniciarControlador()
	{
		if (monitorDispositivos == null) return;
		// The controller is finished first, and re-initialised only after the monitor shows no
		// working device selected.
		ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoFinalizar.Execute();
		var cont = 0;
		// Polls every 500 ms. When cont reaches 10 (about 5 s) and a device is still selected, an
		// error is shown and the process exits.
		while (monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado != null)
		{
			await Task.Delay(500).NoSync();
			cont++;
			if (cont < 10)
				continue;

			await messageDialog.ShowAsync(
				"Erro trocando largura fechando aplicação",
				"Erro",
				EventLevel.Error)
				.WithSync();
			await Finish(Void.Value).WithSync();
			Environment.Exit(0);
		}
		// Starting again after the old run has stopped makes the new sections and offset take
		// effect.
		ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoInicializar.Execute();
	}
}
