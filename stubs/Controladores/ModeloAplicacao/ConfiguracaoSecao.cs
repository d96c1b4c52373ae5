// Substituto mínimo da seção de trabalho do modelo de aplicação do produto (ModeloAplicacao.Geral).
using System.ComponentModel;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Geral;

/// <summary>Uma seção (válvula) do controlador: largura configurada e se está ligada agora.</summary>
public class ConfiguracaoSecao : INotifyPropertyChanged
{
    public ConfiguracaoSecao(Metre largura)
    {
        Largura = largura;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public Metre Largura { get; }

    public bool Status
    {
        get;
        set
        {
            if (field == value) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
        }
    }
}
