/*
 * Builds the fixed list of dependency registrations for the forestry presentation layer and passes
 * it to ImmutableContainerBuilder through the base constructor call. GetRegistrations is a lazy
 * iterator, so none of its CreateSingleton or CreateTransient calls run until the base class
 * enumerates the sequence, and each enumeration runs them again in the order written. It yields 42
 * entries: five shared services, then groups for the seedling sensor, its simulated twin, the
 * valve-block irrigation and the pit marker, and finally the start screens and the startup type.
 */
using System.Collections.Generic;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.InicializacaoDados;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado.Configuracao;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.DependencyInversion;

/// <summary>
/// Representa o registrador de serviços de dependência do controlador de modelo de apresentação do módulo de Silvicultura.
/// </summary>
public sealed class ControladorModeloApresentacaoAplicativoSilviculturaRegistration : ImmutableContainerBuilder
{
    /// <summary>
    /// Inicializa uma nova instância da classe ControladorModeloApresentacaoAplicativoSilviculturaRegistration.
    /// </summary>
    public ControladorModeloApresentacaoAplicativoSilviculturaRegistration() : base(GetRegistrations())
    {
    }

    /// <summary>
    /// Obtém as instâncias do serviço de dependência do controlador de modelo de apresentação do módulo de Silvicultura.
    /// </summary>
    /// <returns>As instâncias do serviço de dependência do módulo de Silvicultura.</returns>
    private static IEnumerable<ContainerRegistration> GetRegistrations()
    {
        // The shared services come first. The base builder receives the entries in exactly the
        // order they are yielded, so moving a line changes the sequence it sees.
        yield return CreateSingleton<ModeloApresentacaoOpcoesControladorSilvicultura>();
        yield return CreateSingleton<ComunicacaoSensorAnalogico>();
        yield return CreateSingleton<ComunicacaoPortaSerial>();
        yield return CreateSingleton<SelecaoTipoSensorPosicao>();
        yield return CreateSingleton<MonitorDispositivos>();

        //Sensor De Mudas
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaSubsolagem>();
        // The subsolagem configuration just above has no simulated counterpart. The eight types
        // from here to the end of this group each have a Simulado twin in the next group, so
        // keeping the two lists in step means editing both.
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaSensorDeMuda>();
        yield return CreateSingleton<ModeloApresentacaoSilviculturaSensorDeMuda>();
        yield return CreateSingleton<ModuloApresentacaoNavegacaoSensorDeMuda>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSensorDeMuda>();
        yield return CreateSingleton<ModeloApresentacaoOpcoesSensorDeMuda>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoMapaSensorDeMuda>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda>();

        //Sensor De Mudas Simulado
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaSensorDeMudaSimulado>();
        // This group mirrors the real sensor entries one for one: Silvicultura configuration, main
        // model, navigation, configuration, options, report, map and operation.
        yield return CreateSingleton<ModeloApresentacaoSilviculturaSensorDeMudaSimulado>();
        yield return CreateSingleton<ModuloApresentacaoNavegacaoSensorDeMudaSimulado>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSensorDeMudaSimulado>();
        yield return CreateSingleton<ModeloApresentacaoOpcoesSensorDeMudaSimulado>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoRelatorioSensorDeMudaSimulado>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoMapaSensorDeMudaSimulado>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoOperacaoSensorDeMudaSimulado>();

        //Irrigacao Bloco de Válvulas
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaIrrigacaoBlocoDeValvulas>();
        // The irrigation group and the pit-marker group register the same eight kinds of type:
        // Silvicultura configuration, option, main model, navigation, map, operation, report and
        // general configuration.
        yield return CreateSingleton<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoOpcaoIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoMapaIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoOperacaoIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoRelatorioIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas>();

        //Marcador de Covas
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaMarcadorDeCovas>();
        // Unlike the irrigation group, this group yields the option type before the main model.
        // The set of kinds is otherwise the same.
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas>();
        yield return CreateSingleton<ModeloApresentacaoSilviculturaMarcadorDeCovas>();
        yield return CreateSingleton<ModuloApresentacaoNavegacaoMarcadorDeCovas>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoMapaMarcadorDeCovas>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoOperacaoMarcadorDeCovas>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoRelatorioMarcadorDeCovas>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoMarcadorDeCovas>();

        //Modulo Inicial Silvicultura
        yield return CreateSingleton<ModeloApresentacaoTelaInicialSilvicultura>();
        // The start screen, installation selection and work-data selection are the last three
        // singletons in the sequence.
        yield return CreateSingleton<ModeloApresentacaoTelaSelecaoInstalacaoSilvicultura>();
        yield return CreateSingleton<ModeloApresentacaoTelaSelecaoDadosTrabalhoSilvicultura>();
        // This is the only entry made with CreateTransient and the only one followed by
        // WithAbstractions. Every other type in the list goes through CreateSingleton. Because it
        // is last, it is yielded only after all 41 singleton registrations above.
        yield return CreateTransient<AplicativoSilviculturaStartup>().WithAbstractions();
    }
}
