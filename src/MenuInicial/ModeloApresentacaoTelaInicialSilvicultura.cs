/*
 * Presentation model for the opening silviculture screen: it reads the device session, shows the
 * operator, vehicle and application names, and opens the next screens from its buttons.
 * OnRunStarting asks the bus for the device session and keeps its identity. ObterStrings and the
 * navigation and configuration buttons need that identity and do nothing without it.
 * ObterNomeDoAplicativo turns the device's default configuration into an application name and a
 * controller type, and the install button uses that type. The navigation button opens job
 * management, writes the chosen job into the session command on the bus, and then opens the
 * controller options.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Diagnostics;
using Solribex.Dominio.Mensagens.ModuloOperacao;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Operadores;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Operadores.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Veiculos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Veiculos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;

/// <summary>
/// Input and output are both Void, so the screen takes no argument when pushed and returns nothing
/// when popped.
/// </summary>
public class ModeloApresentacaoTelaInicialSilvicultura : PresentationModelBase<Void, Void>
{
    private readonly Bus bus;
    private readonly NavigationController navigationController;

    /// <summary>
    /// Each factory's Create builds a fresh presenter for a PushAsync; the generic arguments give
    /// the model, the input type and the result type, so job management takes and returns an
    /// IdentidadeTrabalho.
    /// </summary>
    private readonly Factory<PresenterBase<ModeloApresentacaoGerenciamentoTrabalho, IdentidadeTrabalho, IdentidadeTrabalho>> fabricaTelaGerenciarTrabalho;
    private readonly Factory<PresenterBase<ModeloApresentacaoOpcoesControladorSilvicultura, Void, Void>> fabricaOpcoesControladorSilvicultura;
    private readonly Factory<PresenterBase<ModeloApresentacaoTelaSelecaoInstalacaoSilvicultura, IdentidadeTipoControlador, Void>> fabricaApresentacaoTelaSelecaoInstalacaoSilvicultura;
    private readonly Factory<PresenterBase<Apresentacao.ModeloApresentacao.GerenciarAplicativo.ModeloApresentacaoSelecaoConfiguracao, Apresentacao.ModeloApresentacao.GerenciarAplicativo.TipoAplicativo, Void>> fabricaApresentacaoTelaSelecaoConfiguracao;

    /// <summary>
    /// Set only in OnRunStarting, and only when the session query answers Ok; otherwise it stays
    /// null and every member that checks it returns early.
    /// </summary>
    private IdentidadeSessaoDoDispositivo? identidadeSessaoDoDispositivo;
    /// <summary>
    /// Set only for default configuration values 1 to 4; the fallback branch does not clear it, so
    /// an earlier value stays in place.
    /// </summary>
    private IdentidadeTipoControlador? identidadeTipoControlador;
    /// <summary>
    /// Kept between presses so job management opens with the last chosen job; a null result from
    /// that screen overwrites it with null.
    /// </summary>
    private IdentidadeTrabalho? idTrabalho;

    public ModeloApresentacaoTelaInicialSilvicultura(Bus bus, NavigationController navigationController,
        Factory<PresenterBase<ModeloApresentacaoGerenciamentoTrabalho, IdentidadeTrabalho,
            IdentidadeTrabalho>> fabricaTelaGerenciarTrabalho,
        Factory<PresenterBase<ModeloApresentacaoOpcoesControladorSilvicultura, Void, Void>> fabricaOpcoesControladorSilvicultura,
        Factory<PresenterBase<ModeloApresentacaoTelaSelecaoInstalacaoSilvicultura, IdentidadeTipoControlador, Void>> fabricaApresentacaoTelaSelecaoInstalacaoSilvicultura,
        Factory<PresenterBase<Apresentacao.ModeloApresentacao.GerenciarAplicativo.ModeloApresentacaoSelecaoConfiguracao, Apresentacao.ModeloApresentacao.GerenciarAplicativo.TipoAplicativo, Void>> fabricaApresentacaoTelaSelecaoConfiguracao)
    {
        this.bus = bus;
        this.navigationController = navigationController;

        // The commands are assigned through their properties, so each assignment also raises a
        // change notification for the view.
        BtnVoltar = new SynchronizedCommand(TaskBtnVoltar, SynchronizationBehavior.DisableWhileExecuting, true);
        BtnNavegacao = new SynchronizedCommand(TaskBtnNavegacao, SynchronizationBehavior.DisableWhileExecuting, true);
        BtnGerenciar = new SynchronizedCommand(TaskBtnGerenciar, SynchronizationBehavior.DisableWhileExecuting, true);
        BtnInstalar = new SynchronizedCommand(TaskBtnInstalar, SynchronizationBehavior.DisableWhileExecuting, true);
        BtnConfiguracao = new SynchronizedCommand(TaskBtnConfiguracao, SynchronizationBehavior.DisableWhileExecuting, true);

        this.fabricaTelaGerenciarTrabalho = fabricaTelaGerenciarTrabalho;
        this.fabricaOpcoesControladorSilvicultura = fabricaOpcoesControladorSilvicultura;
        this.fabricaApresentacaoTelaSelecaoInstalacaoSilvicultura = fabricaApresentacaoTelaSelecaoInstalacaoSilvicultura;
        this.fabricaApresentacaoTelaSelecaoConfiguracao = fabricaApresentacaoTelaSelecaoConfiguracao;
    }

    ICommand? btnVoltar;
    public ICommand? BtnVoltar
    {
        get => btnVoltar;
        set
        {
            // Skipping an equal value avoids raising PropertyChanged when nothing changed; the
            // other properties follow the same pattern.
            if (Equals(btnVoltar, value)) return;

            btnVoltar = value;

            OnPropertyChanged();
        }
    }

    ICommand? btnNavegacao;
    public ICommand? BtnNavegacao
    {
        get => btnNavegacao;
        set
        {
            if (Equals(btnNavegacao, value)) return;

            btnNavegacao = value;

            OnPropertyChanged();
        }
    }

    ICommand? btnGerenciar;
    public ICommand? BtnGerenciar
    {
        get => btnGerenciar;
        set
        {
            if (Equals(btnGerenciar, value)) return;

            btnGerenciar = value;

            OnPropertyChanged();
        }
    }

    ICommand? btnConfiguracao;
    public ICommand? BtnConfiguracao
    {
        get => btnConfiguracao;
        set
        {
            if (Equals(btnConfiguracao, value)) return;

            btnConfiguracao = value;

            OnPropertyChanged();
        }
    }

    ICommand? btnInstalar;
    public ICommand? BtnInstalar
    {
        get => btnInstalar;
        set
        {
            if (Equals(btnInstalar, value)) return;

            btnInstalar = value;

            OnPropertyChanged();
        }
    }

    string? nomeOperador;
    public string? NomeOperador
    {
        get => nomeOperador;
        set
        {
            // Ordinal comparison treats two nulls as equal, so setting null over null raises no
            // notification.
            if (string.Equals(nomeOperador, value, StringComparison.Ordinal)) return;

            nomeOperador = value;

            OnPropertyChanged();
        }
    }

    string? nomeSilvicultura;
    public string? NomeSilvicultura
    {
        get => nomeSilvicultura;
        set
        {
            if (string.Equals(nomeSilvicultura, value, StringComparison.Ordinal)) return;

            nomeSilvicultura = value;

            OnPropertyChanged();
        }
    }

    string? nomeDoAplicativo;
    public string? NomeDoAplicativo
    {
        get => nomeDoAplicativo;
        set
        {
            if (string.Equals(nomeDoAplicativo, value, StringComparison.Ordinal)) return;

            nomeDoAplicativo = value;

            OnPropertyChanged();
        }
    }

    bool isAplicativoEnabled;
    public bool IsAplicativoEnabled
    {
        get => isAplicativoEnabled;
        set
        {
            if (isAplicativoEnabled == value) return;

            isAplicativoEnabled = value;

            OnPropertyChanged();
        }
    }

	
	/// <summary>
	/// Being async void, its caller cannot await it or catch its exceptions. The operator and
	/// vehicle lookup runs fully before the application lookup, and both return at once if
	/// OnRunStarting has not stored a session identity.
	/// </summary>
	public async void ObterStrings()
	{
		await ObterNomeOperadorSilvicultura().WithSync();
		await ObterNomeDoAplicativo().WithSync();
	}
	
	
	protected override async Task OnRunStarting(Void input)
	{
        // Parameterless session query; a failed result or any warning other than Ok leaves
        // identidadeSessaoDoDispositivo null.
        var consulta = await bus.Send(new ObterSessaoDoDispositivo()).WithSync();
        if (consulta.TryGetValue(out var sessaoDoDispositivo, out var avisoSessao) && avisoSessao == AvisosSessaoDoDispositivo.Ok)
        {
            identidadeSessaoDoDispositivo = sessaoDoDispositivo.Identidade;
        }

    }

	protected override Task OnRunFinishing()
	{
		// Disposes the base model when the run finishes, so this instance is not meant to be run
		// again afterwards.
		base.Dispose();
		return Task.CompletedTask;
	}

	async Task TaskBtnVoltar()
	{
		// Pops this screen off the navigation stack; BtnGerenciar does exactly the same.
		await navigationController.PopAsync(this).WithSync();
	}

	private async Task ObterNomeDoAplicativo()
	{
		if (identidadeSessaoDoDispositivo == null)
		{
			return;
		}

		// The device identity is passed as both arguments of ObterOuInicializar.
		var result = await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(bus, identidadeSessaoDoDispositivo.IdentidadeDispositivo, identidadeSessaoDoDispositivo.IdentidadeDispositivo).WithSync();

		// If the lookup fails or its warning is not Ok, the name, the enabled flag and the
		// controller type all keep their previous values.
		if (result.TryGetValue(out var dispositivoAplicativo, out var avisoDispApp))
		{
			if (avisoDispApp == AvisosDispositivoAplicativo.Ok)
			{
				// Example: a default configuration of 2 sets the name "Subsolagem", enables the
				// application and builds a Silvicultura controller type with the Subsolagem value.
				if (dispositivoAplicativo.ConfiguracaoPadrao.Valor == 1)
				{
					NomeDoAplicativo = "Sensor De Muda";
					IsAplicativoEnabled = true;
					identidadeTipoControlador = new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (int)IdentidadeTipoControladorSilvicultura.SensorDeMuda);
				}
				else if (dispositivoAplicativo.ConfiguracaoPadrao.Valor == 2)
				{
					NomeDoAplicativo = "Subsolagem";
					IsAplicativoEnabled = true;
					identidadeTipoControlador = new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (int)IdentidadeTipoControladorSilvicultura.Subsolagem);
				}
				else if (dispositivoAplicativo.ConfiguracaoPadrao.Valor == 3)
				{
					NomeDoAplicativo = "Marcador de Covas";
					IsAplicativoEnabled = true;
					identidadeTipoControlador = new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (int)IdentidadeTipoControladorSilvicultura.Marcador);
				}
				else if (dispositivoAplicativo.ConfiguracaoPadrao.Valor == 4)
				{
					NomeDoAplicativo = "Irrigação Bloco de Válvulas";
					IsAplicativoEnabled = true;
					identidadeTipoControlador = new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (int)IdentidadeTipoControladorSilvicultura.IrrigacaoBlocoDeValvulas);
				}
				else
				{
					// Any other value, such as 0 or 5, disables the application but leaves
					// identidadeTipoControlador as it was.
					NomeDoAplicativo = "Selecione Tipo de Controlador";
					IsAplicativoEnabled = false;
				}
			}
		}
	}

	private async Task ObterNomeOperadorSilvicultura()
	{
		if (identidadeSessaoDoDispositivo == null)
		{
			return;
		}
		// Asks again by device and session identity to read the session's current command, which
		// holds the operator and vehicle identities.
		var retornoSessaoIniciada = await bus.Send(new ObterSessaoDoDispositivo(identidadeSessaoDoDispositivo.IdentidadeDispositivo, identidadeSessaoDoDispositivo)).WithSync();

        if (retornoSessaoIniciada.TryGetValue(out var sessaoDoDispositivo, out var avisoSessao) && avisoSessao == AvisosSessaoDoDispositivo.Ok)
		{
			// Operator and vehicle are looked up independently; a missing identity or a non-Ok
			// answer leaves the matching name unchanged.
			if (sessaoDoDispositivo.Comando.IdentidadeOperador != null)
			{
				var consultaOperador = await bus.Send(new ObterOperador(identidadeSessaoDoDispositivo.IdentidadeDispositivo, sessaoDoDispositivo.Comando.IdentidadeOperador)).WithSync();

                if (consultaOperador.TryGetValue(out var operador, out var avisoOperador) && avisoOperador == AvisosOperador.Ok)
                {
                    NomeOperador = operador.Nome;
                }
            }
			if (sessaoDoDispositivo.Comando.IdentidadeVeiculo != null)
			{
				var consultaVeiculo = await bus.Send(new ObterVeiculo(identidadeSessaoDoDispositivo.IdentidadeDispositivo, sessaoDoDispositivo.Comando.IdentidadeVeiculo)).WithSync();
                if (consultaVeiculo.TryGetValue(out var veiculo, out var avisoVeiculo) && avisoVeiculo == AvisosVeiculo.Ok)
                {
                    NomeSilvicultura = veiculo.Nome;
                }

			}
		}
	}

	async Task TaskBtnNavegacao()
	{
		if (identidadeSessaoDoDispositivo == null) return;

		// Awaits job management, passing the last chosen job as input and storing whatever job it
		// returns.
		idTrabalho = await navigationController.PushAsync(fabricaTelaGerenciarTrabalho.Create(), idTrabalho).WithSync();
		// A null result stops here, before the session command is read or changed.
		if (idTrabalho == null)
		{
			return;
		}
		// The session is fetched again so the current command is updated rather than a stale copy.
		var retornoSessaoIniciada = await bus.Send(new ObterSessaoDoDispositivo(identidadeSessaoDoDispositivo.IdentidadeDispositivo, identidadeSessaoDoDispositivo)).WithSync();

        if (retornoSessaoIniciada.TryGetValue(out var sessaoDoDispositivo, out var avisoSessao) && avisoSessao == AvisosSessaoDoDispositivo.Ok)
		{
			// Only the job identity is changed on the fetched command; the whole command is then
			// sent back with AlterarComandoSessaoDoDispositivo.
			sessaoDoDispositivo.Comando.IdentidadeTrabalho = idTrabalho;
			
			var resultado = await bus.Send(new AlterarComandoSessaoDoDispositivo(identidadeSessaoDoDispositivo.IdentidadeDispositivo, sessaoDoDispositivo.Identidade, sessaoDoDispositivo.Comando)).WithSync();
			if (resultado == AvisosSessaoDoDispositivo.Ok)
			{
				// The options screen opens only after the session update answers Ok.
				await navigationController.PushAsync(fabricaOpcoesControladorSilvicultura.Create()).WithSync();
			}
			else
			{
				// On any other answer there is only debug output, and the user stays on this
				// screen.
				Debug.WriteLine("Erro alterando sessão de dispositivo");
			}

		}
	}

	async Task TaskBtnGerenciar()
	{
		await navigationController.PopAsync(this).WithSync();
	}

	async Task TaskBtnInstalar()
	{
		// Null until ObterNomeDoAplicativo has matched a configuration from 1 to 4, so before that
		// the install button does nothing.
		if (identidadeTipoControlador != null)
		{
			await navigationController.PushAsync(fabricaApresentacaoTelaSelecaoInstalacaoSilvicultura.Create(), identidadeTipoControlador).WithSync();
		}
	}

	async Task TaskBtnConfiguracao()
	{
		// The session identity is checked here but not passed on; the configuration screen
		// receives only the Silvicultura application type.
		if (identidadeSessaoDoDispositivo == null) return;
        await navigationController.PushAsync(fabricaApresentacaoTelaSelecaoConfiguracao.Create(), Apresentacao.ModeloApresentacao.GerenciarAplicativo.TipoAplicativo.Silvicultura).WithSync();
    }
}
