// Substituto mínimo do controlador em execução do modelo de aplicação do produto (configuração, estado e indicadores).
using System.ComponentModel;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Controladores.ModeloAplicacao;

/// <summary>Fotografia do estado do controlador: ligado/desligado, posição, velocidade e rumo.</summary>
public sealed record StatusControlador
{
    public bool Status { get; init; }
    public Position2D Posicao { get; init; }
    public KilometrePerHour Velocidade { get; init; }
    public ArcDegree Heading { get; init; }
}

/// <summary>A configuração com que o controlador foi iniciado.</summary>
public class ConfiguracaoControlador
{
    public ConfiguracaoControlador(SessaoDeTrabalho sessaoDeTrabalho)
    {
        SessaoDeTrabalho = sessaoDeTrabalho;
    }

    public SessaoDeTrabalho SessaoDeTrabalho { get; }
}

/// <summary>O controlador em execução: identidade, configuração e estado atual.</summary>
public class Controlador : INotifyPropertyChanged
{
    public Controlador(IdentidadeDispositivoControlando identidade, ConfiguracaoControlador configuracaoControlador, StatusControlador statusControlador)
    {
        Identidade = identidade;
        ConfiguracaoControlador = configuracaoControlador;
        StatusControlador = statusControlador;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public IdentidadeDispositivoControlando Identidade { get; }

    public ConfiguracaoControlador ConfiguracaoControlador { get; }

    public StatusControlador StatusControlador
    {
        get;
        internal set
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusControlador)));
        }
    }
}

/// <summary>Tempos acumulados da sessão, em segundos.</summary>
public sealed record Indicadores
{
    public float? TempoProdutivo { get; init; }
    public float? TempoImprodutivo { get; init; }
    public float? TempoEmTranslado { get; init; }
}
