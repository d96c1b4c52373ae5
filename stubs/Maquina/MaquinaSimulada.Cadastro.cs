// Substituto simples da máquina (eletrônica + cadastro): o cadastro — sessão, operadores, veículos, trabalhos e registros do dispositivo.
using System.Text.Json;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Dominio.Mensagens.ModuloOperacao;
using Solribex.Dominio.Mensagens.ModuloValores;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Dispositivos.Consultas.ObterInformacaoSerializadaDoDispositivoPorDispositivo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Consultas.ObterInformacaoTrabalho;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Operadores;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Operadores.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Veiculos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Veiculos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Simulacao;

public sealed partial class MaquinaSimulada
{
    /// <summary>O dispositivo simulado (das configurações).</summary>
    public IdentidadeDispositivo Dispositivo { get; private set; }

    /// <summary>A sessão ativa do dispositivo.</summary>
    public IdentidadeSessaoDoDispositivo SessaoAtiva { get; private set; }

    public Dictionary<IdentidadeSessaoDoDispositivo, SessaoDoDispositivo> Sessoes { get; } = new();
    public Dictionary<IdentidadeOperador, Operador> Operadores { get; } = new();
    public Dictionary<IdentidadeVeiculo, Veiculo> Veiculos { get; } = new();
    public List<Trabalho> Trabalhos { get; } = new();
    public List<ConfiguracaoAplicativo> ConfiguracoesAplicativo { get; } = new();
    public List<Alarme> Alarmes { get; } = new();
    public Dictionary<IdentidadeDispositivo, DispositivoAplicativo<ParametrosAplicativoSilvicultura>> DispositivosAplicativo { get; } = new();

    /// <summary>Por dispositivo e tipo de controlador (IdentidadeTipoControlador.Valor).</summary>
    public Dictionary<(IdentidadeDispositivo Dispositivo, int TipoControlador), DispositivoControlando<ParametroTipoAplicacaoSilvicultura>> DispositivosControlando { get; } = new();

    public Dictionary<IdentidadeTrabalhoPorAplicacao, TrabalhoPorAplicacao> TrabalhosPorAplicacao { get; } = new();

    // "new IdentidadeDispositivo()" (Valor 0) é o dispositivo local: normaliza para o das configurações.
    private IdentidadeDispositivo Normalizar(IdentidadeDispositivo identidade) =>
        identidade == null || identidade == new IdentidadeDispositivo() ? Dispositivo : identidade;

    private bool Local(IdentidadeDispositivo identidade) => identidade != null && Normalizar(identidade) == Dispositivo;

    private void SemearCadastro()
    {
        Dispositivo = new IdentidadeDispositivo(Configuracao.Dispositivo);

        var operador = new Operador { Identidade = new IdentidadeOperador(Configuracao.Operador.Id), Nome = Configuracao.Operador.Nome };
        Operadores[operador.Identidade] = operador;
        var veiculo = new Veiculo { Identidade = new IdentidadeVeiculo(Configuracao.Veiculo.Id), Nome = Configuracao.Veiculo.Nome };
        Veiculos[veiculo.Identidade] = veiculo;

        // Uma sessão aberta: o operador no veículo, ainda sem trabalho.
        SessaoAtiva = new IdentidadeSessaoDoDispositivo(Dispositivo, 1);
        Sessoes[SessaoAtiva] = new SessaoDoDispositivo
        {
            Identidade = SessaoAtiva,
            Comando = new ComandoSessaoDoDispositivo { IdentidadeOperador = operador.Identidade, IdentidadeVeiculo = veiculo.Identidade },
            Configuracao = new ConfiguracaoSessaoDoDispositivo { IdentidadeCliente = new IdentidadeCliente(Configuracao.Cliente) },
        };

        foreach (var alarme in Configuracao.Alarmes)
            Alarmes.Add(new Alarme(new IdentidadeAlarme(alarme.Numero),
                new TraducoesNome(alarme.Nome("pt-BR"), alarme.Nome("es-AR"), alarme.Nome("en-US"))));

        foreach (var configuracao in Configuracao.ConfiguracoesAplicativo)
            ConfiguracoesAplicativo.Add(new ConfiguracaoAplicativo(
                new IdentidadeConfiguracaoAplicativo(FabricaIdentidadeAplicativo.Silvicultura, configuracao.Id), configuracao.Nome));
    }

    private void RegistrarCadastro()
    {
        // Sessão do dispositivo; sem argumentos, a sessão ativa do dispositivo local.
        Registrar<ObterSessaoDoDispositivo, Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>>(m =>
        {
            var identidade = m.Identidade ?? SessaoAtiva;
            return (m.IdentidadeDispositivo == null || Local(m.IdentidadeDispositivo)) && Sessoes.TryGetValue(identidade, out var sessao)
                ? Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>.Success(Copiar(sessao))
                : Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>.Failure(AvisosSessaoDoDispositivo.SessaoNaoEncontrada);
        });
        Registrar<AlterarComandoSessaoDoDispositivo, AvisosSessaoDoDispositivo>(m =>
        {
            if (!Local(m.IdentidadeDispositivo) || m.Identidade == null || m.Comando == null || !Sessoes.TryGetValue(m.Identidade, out var sessao))
                return AvisosSessaoDoDispositivo.SessaoNaoEncontrada;
            sessao.Comando = Copiar(m.Comando);
            return AvisosSessaoDoDispositivo.Ok;
        });

        // Operadores e veículos.
        Registrar<ObterOperador, Result<Operador, AvisosOperador>>(m =>
            Local(m.IdentidadeDispositivo) && m.Identidade != null && Operadores.TryGetValue(m.Identidade, out var operador)
                ? Result<Operador, AvisosOperador>.Success(operador)
                : Result<Operador, AvisosOperador>.Failure(AvisosOperador.OperadorNaoEncontrado));
        Registrar<ObterVeiculo, Result<Veiculo, AvisosVeiculo>>(m =>
            Local(m.IdentidadeDispositivo) && m.Identidade != null && Veiculos.TryGetValue(m.Identidade, out var veiculo)
                ? Result<Veiculo, AvisosVeiculo>.Success(veiculo)
                : Result<Veiculo, AvisosVeiculo>.Failure(AvisosVeiculo.VeiculoNaoEncontrado));

        // Trabalhos (telas do shell).
        Registrar<ObterTodosTrabalhos, Trabalho[]>(m =>
            Trabalhos.Where(t => t.Identidade.IdentidadeDispositivo == Normalizar(m.IdentidadeDispositivo)).ToArray());
        Registrar<CriarTrabalho, Trabalho>(m =>
        {
            var identidade = new IdentidadeTrabalho { IdentidadeDispositivo = Normalizar(m.IdentidadeDispositivo), Valor = Trabalhos.Count + 1 };
            var trabalho = new Trabalho(identidade, m.Nome);
            Trabalhos.Add(trabalho);
            return trabalho;
        });

        // Configurações do aplicativo (só há o catálogo da Silvicultura).
        Registrar<ObterConfiguracoesAplicativo, ConfiguracaoAplicativo[]>(m =>
            m.TipoAplicativo == TipoAplicativo.Silvicultura ? ConfiguracoesAplicativo.ToArray() : Array.Empty<ConfiguracaoAplicativo>());

        // DispositivoAplicativo da Silvicultura.
        Registrar<ObterOuInicializarDispositivoAplicativo, Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo>>(m =>
        {
            if (!Local(m.Destino) || m.Dispositivo == null)
                return Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo>.Failure(AvisosDispositivoAplicativo.DispositivoAplicativoInexistente);
            var dispositivo = Normalizar(m.Dispositivo);
            if (!DispositivosAplicativo.TryGetValue(dispositivo, out var registro))
            {
                registro = new DispositivoAplicativo<ParametrosAplicativoSilvicultura>(
                    new IdentidadeDispositivoAplicativo(dispositivo, FabricaIdentidadeAplicativo.Silvicultura),
                    new ParametrosAplicativoSilvicultura { TipoAntena = TipoSensorPosicao.Nenhum },
                    new IdentidadeConfiguracaoAplicativo(FabricaIdentidadeAplicativo.Silvicultura, 0));
                DispositivosAplicativo[dispositivo] = registro;
            }
            return Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo>.Success(registro);
        });
        Registrar<AlterarDispositivoAplicativo, AvisosDispositivoAplicativo>(m =>
        {
            if (!Local(m.Destino) || m.DispositivoAplicativo?.Identidade == null)
                return AvisosDispositivoAplicativo.DispositivoAplicativoInexistente;
            DispositivosAplicativo[Normalizar(m.DispositivoAplicativo.Identidade.IdentidadeDispositivo)] = m.DispositivoAplicativo;
            return AvisosDispositivoAplicativo.Ok;
        });

        // DispositivoControlando por dispositivo e tipo de controlador.
        Registrar<ObterDispositivoControlando, Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>(m =>
            Local(m.Destino) && m.Dispositivo != null && DispositivosControlando.TryGetValue((Normalizar(m.Dispositivo), (int)m.Tipo), out var registro)
                ? Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>.Success(registro)
                : Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>.Failure(AvisosDispositivoControlando.DispositivoControlandoInexistente));
        Registrar<ObterOuInicializarDispositivoControlando, Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>(ObterOuInicializarDispositivoControlando);
        Registrar<AlterarDispositivoControlando, AvisosDispositivoControlando>(m =>
        {
            var registro = m.DispositivoControlando;
            if (!Local(m.Destino) || registro?.Identidade?.IdentidadeDispositivo == null || registro.Identidade.IdentidadeTipoControlador == null)
                return AvisosDispositivoControlando.DispositivoControlandoInexistente;
            DispositivosControlando[(Normalizar(registro.Identidade.IdentidadeDispositivo), registro.Identidade.IdentidadeTipoControlador.Valor)] = registro;
            return AvisosDispositivoControlando.Nenhum;
        });

        // TrabalhoPorAplicacao e informação serializada.
        Registrar<ObterTrabalhoPorAplicacao<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura>,
            Result<TrabalhoPorAplicacao<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura>, AvisosTrabalhoPorAplicacao>>(m =>
            ObterTrabalhoPorAplicacao<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura>(m.Destino, m.Identidade, m.Inicializar));
        Registrar<AlterarTrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>(m =>
        {
            if (!Local(m.IdentidadeDispositivo) || m.TrabalhoPorAplicacao?.Identidade == null)
                return AvisosTrabalhoPorAplicacao.TrabalhoInexistente;
            TrabalhosPorAplicacao[m.TrabalhoPorAplicacao.Identidade] = m.TrabalhoPorAplicacao;
            return AvisosTrabalhoPorAplicacao.Ok;
        });
        RegistrarInformacaoSerializada<InformacaoShapePonto>();

        // Catálogo de alarmes, paginado.
        // O catálogo das configurações vale para qualquer tipo de aplicação (o aplicativo pede o de Veiculo).
        Registrar<ObterTodosAlarmesTipoAplicacao, Result<PaginaResultado<Alarme>, AvisosAlarme>>(m =>
            Local(m.IdentidadeDispositivo)
                ? Result<PaginaResultado<Alarme>, AvisosAlarme>.Success(new PaginaResultado<Alarme>(Alarmes.Skip(m.Inicio).Take(m.Quantidade).ToArray()))
                : Result<PaginaResultado<Alarme>, AvisosAlarme>.Failure(AvisosAlarme.AlarmesInexistentes));
    }

    // Devolve o registro guardado, criando-o com as larguras dadas; larguras diferentes reescrevem as seções.
    private Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando> ObterOuInicializarDispositivoControlando(
        ObterOuInicializarDispositivoControlando mensagem)
    {
        var dispositivo = Normalizar(mensagem.Dispositivo);
        var chave = (dispositivo, (int)mensagem.Tipo);
        var larguras = mensagem.Larguras ?? Array.Empty<Metre>();
        if (!Local(mensagem.Destino) || mensagem.Dispositivo == null)
            return Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>.Failure(AvisosDispositivoControlando.DispositivoControlandoInexistente);
        if (!DispositivosControlando.TryGetValue(chave, out var registro))
        {
            registro = new DispositivoControlando<ParametroTipoAplicacaoSilvicultura>(
                new IdentidadeDispositivoControlando(dispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (int)mensagem.Tipo)));
            DispositivosControlando[chave] = registro;
        }
        if (larguras.Length > 0 && !registro.Secoes.Select(s => s.Largura).SequenceEqual(larguras))
        {
            // Cada seção nova mantém o componente da seção de mesma posição, se havia.
            var antigas = registro.Secoes;
            registro.Secoes = larguras.Select((largura, i) => new SecaoDispositivoControlando(largura)
            {
                ComponenteTeorico0 = i < antigas.Count ? antigas[i].ComponenteTeorico0 : new ComponenteTeorico(),
            }).ToList();
        }
        return Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>.Success(registro);
    }

    private Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao> ObterTrabalhoPorAplicacao<TS, TA, TI>(
        IdentidadeDispositivo destino, IdentidadeTrabalhoPorAplicacao identidade, bool inicializar)
        where TS : class, new() where TA : class, new() where TI : class, new()
    {
        if (!Local(destino) || identidade == null)
            return Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao>.Failure(AvisosTrabalhoPorAplicacao.TrabalhoInexistente);
        if (!TrabalhosPorAplicacao.TryGetValue(identidade, out var registro))
        {
            if (!inicializar)
                return Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao>.Failure(AvisosTrabalhoPorAplicacao.TrabalhoInexistente);
            registro = new TrabalhoPorAplicacao(identidade.Clone());
            TrabalhosPorAplicacao[identidade] = registro;
        }
        return Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao>.Success(TrabalhoPorAplicacao<TS, TA, TI>.De(registro));
    }

    // Serializa com System.Text.Json no blob e lê de volta.
    private void RegistrarInformacaoSerializada<T>()
    {
        Registrar<ObterInformacaoSerializada<T>, Result<InformacaoSerializada, AvisosTrabalhoPorAplicacao>>(m =>
            Local(m.IdentidadeDispositivo) && m.Informacao != null
                ? Result<InformacaoSerializada, AvisosTrabalhoPorAplicacao>.Success(new InformacaoSerializada(JsonSerializer.SerializeToUtf8Bytes(m.Informacao)))
                : Result<InformacaoSerializada, AvisosTrabalhoPorAplicacao>.Failure(AvisosTrabalhoPorAplicacao.InformacaoInexistente));
        Registrar<ObterInformacaoTrabalho<T>, Result<T, AvisosTrabalhoPorAplicacao>>(m =>
            Local(m.IdentidadeDispositivo) && m.InformacaoSerializada?.Dados is { Length: > 0 } dados
                ? Result<T, AvisosTrabalhoPorAplicacao>.Success(JsonSerializer.Deserialize<T>(dados))
                : Result<T, AvisosTrabalhoPorAplicacao>.Failure(AvisosTrabalhoPorAplicacao.InformacaoInexistente));
    }

    // Cópias de sessão: quem lê edita a sua cópia e grava com AlterarComandoSessaoDoDispositivo.
    private static SessaoDoDispositivo Copiar(SessaoDoDispositivo sessao) => new()
    {
        Identidade = sessao.Identidade,
        Comando = Copiar(sessao.Comando),
        Configuracao = sessao.Configuracao,
    };

    private static ComandoSessaoDoDispositivo Copiar(ComandoSessaoDoDispositivo comando) => new()
    {
        IdentidadeOperador = comando.IdentidadeOperador,
        IdentidadeVeiculo = comando.IdentidadeVeiculo,
        IdentidadeTrabalho = comando.IdentidadeTrabalho,
    };
}
