/*
 * Presentation model for a screen that takes a controller-type identity and returns nothing. Back
 * pops this screen, and the configuration button's action is empty. The job-data button pushes the
 * job-management screen; if that returns a job identity, it then pushes the job-data selection
 * screen with the controller type and that job as a tuple. The returned job identity is kept in a
 * field and passed back as input the next time job management opens.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;

public class ModeloApresentacaoTelaSelecaoInstalacaoSilvicultura
	: PresentationModelBase<IdentidadeTipoControlador, Void>
{
	private readonly NavigationController navigationController;
	/// <summary>
	/// Create is called on each button press, so each push receives the presenter returned by that
	/// call.
	/// </summary>
	private readonly Factory<PresenterBase<ModeloApresentacaoTelaSelecaoDadosTrabalhoSilvicultura, Tuple<IdentidadeTipoControlador, IdentidadeTrabalho>, Void>> fabricaApresentacaoTelaSelecaoDadosTrabalho;
	private readonly Factory<PresenterBase<ModeloApresentacaoGerenciamentoTrabalho, IdentidadeTrabalho, IdentidadeTrabalho>> fabricaApresentacaoGerenciamentoTrabalho;

	public ModeloApresentacaoTelaSelecaoInstalacaoSilvicultura(
		NavigationController navigationController,
		Factory<PresenterBase<ModeloApresentacaoGerenciamentoTrabalho, IdentidadeTrabalho, IdentidadeTrabalho>> fabricaApresentacaoGerenciamentoTrabalho,
		Factory<PresenterBase<ModeloApresentacaoTelaSelecaoDadosTrabalhoSilvicultura, Tuple<IdentidadeTipoControlador, IdentidadeTrabalho>, Void>> fabricaApresentacaoTelaSelecaoDadosTrabalho)
	{
		this.navigationController = navigationController;
		this.fabricaApresentacaoTelaSelecaoDadosTrabalho = fabricaApresentacaoTelaSelecaoDadosTrabalho;
		this.fabricaApresentacaoGerenciamentoTrabalho = fabricaApresentacaoGerenciamentoTrabalho;

		// Placeholder controller type until OnRunStarting stores the run input.
		this.identidadeTipoControlador = new IdentidadeTipoControlador();
		this.ComandoVoltar = new SynchronizedCommand(this.Voltar);
		this.BtnConfiguracao = new SynchronizedCommand(this.FuncaoBtnConfiguracao);
		this.BtnDadosTrabalho = new SynchronizedCommand(this.FuncaoBtnDadosTrabalho);

		this.fabricaApresentacaoTelaSelecaoDadosTrabalho = fabricaApresentacaoTelaSelecaoDadosTrabalho;
		this.fabricaApresentacaoGerenciamentoTrabalho = fabricaApresentacaoGerenciamentoTrabalho;

		this.identidadeTipoControlador = new IdentidadeTipoControlador();
	}

	#region Comandos da Apresentação

	private ICommand comandoVoltar;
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

	private ICommand btnConfiguracao;
	public ICommand BtnConfiguracao
	{
		get { return this.btnConfiguracao; }
		set
		{
			if (object.Equals(this.btnConfiguracao, value))
				return;
			this.btnConfiguracao = value;
			OnPropertyChanged(nameof(BtnConfiguracao));
		}
	}

	private ICommand btnDadosTrabalho;
	public ICommand BtnDadosTrabalho
	{
		get { return this.btnDadosTrabalho; }
		set
		{
			if (Equals(this.btnDadosTrabalho, value))
				return;
			this.btnDadosTrabalho = value;
			OnPropertyChanged(nameof(BtnDadosTrabalho));
		}
	}

	#endregion

	#region Variáveis para comunicação com o comando do Use Case

	private IdentidadeTipoControlador identidadeTipoControlador;
	/// <summary>
	/// Starts as null, so the first job-management push receives null as its input.
	/// </summary>
	private IdentidadeTrabalho identidadeTrabalho;

	#endregion

	#region Overrides

	/// <summary>
	/// Stores the controller type that FuncaoBtnDadosTrabalho later pairs with the chosen job.
	/// </summary>
	protected override Task OnRunStarting(IdentidadeTipoControlador input)
	{
		this.identidadeTipoControlador = input;
		return Task.CompletedTask;
	}

	protected override Task OnRunFinishing()
	{
		return Task.CompletedTask;
	}

	#endregion

	private async void Voltar()
	{
		_ = await this.navigationController.PopAsync(this).WithSync();
	}

	private void FuncaoBtnConfiguracao()
	{ }

	/// <summary>
	/// Runs the two screens in sequence. If the first press returns job J, the data screen gets
	/// (controller type, J), and the next press opens job management with J. If it returns null,
	/// the field is overwritten with null and no second screen is pushed.
	/// </summary>
	private async void FuncaoBtnDadosTrabalho()
	{
		this.identidadeTrabalho = await this.navigationController.PushAsync(this.fabricaApresentacaoGerenciamentoTrabalho.Create(), this.identidadeTrabalho).WithSync();
		// The data screen opens only after job management has returned a non-null job; its own
		// result is discarded.
		if (this.identidadeTrabalho is not null)
			_ = await this.navigationController.PushAsync(this.fabricaApresentacaoTelaSelecaoDadosTrabalho.Create(), new Tuple<IdentidadeTipoControlador, IdentidadeTrabalho>(this.identidadeTipoControlador, this.identidadeTrabalho)).WithSync();
	}
}
