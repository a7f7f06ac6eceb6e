using System;
using System.Collections.Generic;
using System.Windows;
using Telvatec.Syretia.CrossCutting.DataClasses.ExportModel;
using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Viewer.ViewModels
{
  /// <summary>
  /// A stamp on a document. Position, Target and EffectiveTarget are relative to the lower left
  /// corner of the document extents, ViewExtent is in drawing coordinates. Colour, text colour,
  /// text and radius come from the stamp template unless the host overrides them.
  /// </summary>
  public class StampViewModel : ViewModelBase
  {
    private string _text;
    private Point _position;
    private Point _target;
    private Point _effectiveTarget;
    private Rect _viewExtent = Rect.Empty;
    private StampTemplateModel _stampTemplate;
    private bool _isVisible = true;
    private bool _isHighlighted;
    private bool _isSelected;
    private double? _radius;
    private string _overrideColor;
    private string _overrideTextColor;
    private string _overrideText;

    public Guid Id { get; set; }

    public CharacteristicModel Characteristic { get; set; }

    public List<TagModel> Tags { get; set; }

    public List<Point> DestinationBounds { get; set; }

    public string Text
    {
      get => _text;
      set
      {
        if (!SetProperty(ref _text, value)) return;
        OnPropertyChanged(nameof(EffectiveText));
      }
    }

    public Point Position
    {
      get => _position;
      set
      {
        if (!SetProperty(ref _position, value)) return;
        OnPropertyChanged(nameof(Bounds));
      }
    }

    public Point Target
    {
      get => _target;
      set => SetProperty(ref _target, value);
    }

    public Point EffectiveTarget
    {
      get => _effectiveTarget;
      set => SetProperty(ref _effectiveTarget, value);
    }

    public Rect ViewExtent
    {
      get => _viewExtent;
      set => SetProperty(ref _viewExtent, value);
    }

    public StampTemplateModel StampTemplate
    {
      get => _stampTemplate;
      set
      {
        if (!SetProperty(ref _stampTemplate, value)) return;
        OnPropertyChanged(nameof(Radius));
        OnPropertyChanged(nameof(Bounds));
        OnPropertyChanged(nameof(EffectiveStampColor));
        OnPropertyChanged(nameof(EffectiveTextColor));
      }
    }

    public bool IsVisible
    {
      get => _isVisible;
      set => SetProperty(ref _isVisible, value);
    }

    public bool IsHighlighted
    {
      get => _isHighlighted;
      set => SetProperty(ref _isHighlighted, value);
    }

    /// <summary>
    /// Set by the document for its selected stamp.
    /// </summary>
    public bool IsSelected
    {
      get => _isSelected;
      set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// The radius of the template until the host sets one; ResetRadius returns to the template.
    /// </summary>
    public double Radius
    {
      get => _radius ?? StampTemplate?.Radius ?? 0;
      set
      {
        _radius = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(Bounds));
      }
    }

    public void ResetRadius()
    {
      _radius = null;
      OnPropertyChanged(nameof(Radius));
      OnPropertyChanged(nameof(Bounds));
    }

    /// <summary>
    /// The square the stamp circle is drawn in, relative to the document extents like Position.
    /// </summary>
    public Rect Bounds => new Rect(Position.X - Radius, Position.Y - Radius, 2 * Radius, 2 * Radius);

    /// <summary>
    /// Colour set by the host; null shows the colour of the template.
    /// </summary>
    public string OverrideColor
    {
      get => _overrideColor;
      set
      {
        if (!SetProperty(ref _overrideColor, value)) return;
        OnPropertyChanged(nameof(EffectiveStampColor));
        OnPropertyChanged(nameof(EffectiveTextColor));
      }
    }

    public string EffectiveStampColor => OverrideColor ?? StampTemplate?.ColorString;

    /// <summary>
    /// Text colour set by the host; null writes white in a filled stamp and the stamp colour in an
    /// open one.
    /// </summary>
    public string OverrideTextColor
    {
      get => _overrideTextColor;
      set
      {
        if (!SetProperty(ref _overrideTextColor, value)) return;
        OnPropertyChanged(nameof(EffectiveTextColor));
      }
    }

    public string EffectiveTextColor => OverrideTextColor ?? (StampTemplate?.FillStamp == true ? "White" : EffectiveStampColor);

    /// <summary>
    /// Text set by the host; null shows Text.
    /// </summary>
    public string OverrideText
    {
      get => _overrideText;
      set
      {
        if (!SetProperty(ref _overrideText, value)) return;
        OnPropertyChanged(nameof(EffectiveText));
      }
    }

    public string EffectiveText => OverrideText ?? Text;
  }
}
