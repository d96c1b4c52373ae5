/*
 * Presentation model for a screen that takes a controller-type identity and a job identity as its
 * run input and returns nothing. The constructor binds the back command to pop this screen off the
 * navigation stack and binds three more commands whose actions have empty bodies. OnRunStarting
 * copies the two identities out of the input tuple into private fields.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;

public class ModeloApresentacaoTelaSelecaoDadosTrabalhoSilvicultura
	: PresentationModelBase<Tuple<IdentidadeTipoControlador, IdentidadeTrabalho>, Void>
{
	private readonly NavigationController navigationController;

	public ModeloApresentacaoTelaSelecaoDadosTrabalhoSilvicultura(NavigationController navigationController)
	{
		this.navigationController = navigationController;
		// Placeholder identities that OnRunStarting replaces with the run input.
		this.identidadeTipoControlador = new IdentidadeTipoControlador();
		this.identidadeTrabalho = new IdentidadeTrabalho();

		this.ComandoVoltar = new SynchronizedCommand(this.Voltar);
		this.BtnAlarmes = new SynchronizedCommand(this.FuncaoBtnAlarmes);
		this.BtnMapas = new SynchronizedCommand(this.FuncaoBtnMapas);
		this.BtnIndicadores = new SynchronizedCommand(this.FuncaoBtnIndicadores);

		this.identidadeTipoControlador = new IdentidadeTipoControlador();
		this.identidadeTrabalho = new IdentidadeTrabalho();
	}

	#region Comandos da Apresentação

	private ICommand comandoVoltar;
	/// <summary>
	/// Each command setter returns early on an equal value, so OnPropertyChanged fires only when
	/// the command actually changes; the other setters here follow the same pattern.
	/// </summary>
	public ICommand ComandoVoltar
	{
		get { return this.comandoVoltar; }
		set
		{
			if (object.Equals(this.comandoVoltar, value))
				return;
			this.comandoVoltar = value;
			OnPropertyChanged(nameof(ComandoVoltar));
		}
	}

	private ICommand btnAlarmes;
	public ICommand BtnAlarmes
	{
		get { return this.btnAlarmes; }
		set
		{
			if (Equals(this.btnAlarmes, value))
				return;
			this.btnAlarmes = value;
			OnPropertyChanged(nameof(BtnAlarmes));
		}
	}

	private ICommand btnMapas;
	public ICommand BtnMapas
	{
		get { return this.btnMapas; }
		set
		{
			if (Equals(this.btnMapas, value))
				return;
			this.btnMapas = value;
			OnPropertyChanged(nameof(BtnMapas));
		}
	}

	private ICommand btnIndicadores;
	public ICommand BtnIndicadores
	{
		get { return this.btnIndicadores; }
		set
		{
			if (Equals(this.btnIndicadores, value))
				return;
			this.btnIndicadores = value;
			OnPropertyChanged(nameof(BtnIndicadores));
		}
	}

	#endregion

	#region Variáveis para comunicação com o comando do Use Case

	private IdentidadeTipoControlador identidadeTipoControlador;
	private IdentidadeTrabalho identidadeTrabalho;

	#endregion

	/// <summary>
	/// Item1 becomes the controller type and Item2 the job; a null tuple would throw when Item1 is
	/// read.
	/// </summary>
	protected override Task OnRunStarting(Tuple<IdentidadeTipoControlador, IdentidadeTrabalho> input)
	{
		this.identidadeTipoControlador = input.Item1;
		this.identidadeTrabalho = input.Item2;
		return Task.CompletedTask;
	}

	protected override Task OnRunFinishing()
	{
		return Task.CompletedTask;
	}

	/// <summary>
	/// Pops this screen and discards the popped result; being async void, it returns control to the
	/// command at the first await.
	/// </summary>
	private async void Voltar()
	{
		_ = await this.navigationController.PopAsync(this).WithSync();
	}
	/// <summary>
	/// The alarm, map and indicator actions have empty bodies, so invoking those buttons changes
	/// nothing.
	/// </summary>
	private void FuncaoBtnAlarmes()
	{ }

	private void FuncaoBtnMapas()
	{ }
	private void FuncaoBtnIndicadores()
	{ }
}
