/*
 * Holds the away-mode settings for one network: on/off flags, an auto-away minute count, message
 * and nick strings, and three string lists. Each member is a plain stored value with no logic
 * tying them together, so the code that reads them decides how they combine.
 */
using System.Collections.ObjectModel;

namespace ZensaLix {
  public class AwayItems {
    bool showAwayChannels, showAwayPrivates, showAwayHighlights, showBackchannels, changeNick, autoAway;
    /// <summary>
    /// Starts at 15 for every new instance; the setter stores whatever value it is given.
    /// </summary>
    int autoAwayMin = 15;
    string awayMessage = string.Empty, awayNick = string.Empty, backMessage = string.Empty,
    network = string.Empty, nick = string.Empty;
    /// <summary>
    /// The lists are created once and are readonly, so callers change their contents through the
    /// getters instead of replacing them; each starts empty.
    /// </summary>
    readonly Collection<string> awayCommands = new Collection<string>();
    readonly Collection<string> awayIgnores = new Collection<string>();
    readonly Collection<string> backCommands = new Collection<string>();

    /// <summary>
    /// Only the network is set here; the other strings keep their empty defaults and every flag
    /// starts false.
    /// </summary>
    public AwayItems(string network) { this.network = network; }

    public Collection<string> AwayCommands {
      get { return awayCommands; }
    }

    public Collection<string> AwayIgnores {
      get { return awayIgnores; }
    }

    public Collection<string> BackCommands {
      get { return backCommands; }
    }

    public string Network {
      get { return network; }
      set { network = value; }
    }

    public bool AutoAway{
      get{ return autoAway; }
      set{ autoAway = value; }
    }

    public int AutoAwayMin{
      get{ return autoAwayMin; }
      set{ autoAwayMin = value; }
    }

    public string AwayNick {
      get{ return awayNick; }
      set{ awayNick = value; }
    }

    public bool ShowAwayChannels{
      get{ return showAwayChannels; }
      set{ showAwayChannels = value; }
    }

    public bool ShowAwayPrivates{
      get{ return showAwayPrivates; }
      set{ showAwayPrivates = value; }
    }

    public bool ShowAwayHighlights{
      get{ return showAwayHighlights; }
      set{ showAwayHighlights = value; }
    }

    public string AwayMessage {
      get{ return awayMessage; }
      set{ awayMessage = value; }
    }

    public bool ShowBackchannels{
      get{ return showBackchannels; }
      set{ showBackchannels = value; }
    }

    public bool ChangeNick{
      get{ return changeNick; }
      set{ changeNick = value; }
    }

    public string BackMessage {
      get { return backMessage; }
      set { backMessage = value; }
    }

    public string Nick {
      get { return nick; }
      set { nick = value; }
    }
  }
}
