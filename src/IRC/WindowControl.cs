/*
 * Keeps an IRC client's windows either as pages of one TabControl or as MDI child FormWindow forms
 * with a strip of labels as buttons, and rebuilds them all when the layout switches. Each window
 * has a key: channels ("#") and queries ("!") join target and server with '¦', and server windows
 * use the server name alone. That key names the page or form, its strip label, and its entries in
 * mainForm's Channels, Messages and History. AddWindow adds controls in a fixed order (split
 * container, input, topic), and every lookup reads them back by index. Most methods branch on
 * mainForm.UseTabs.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;

namespace IRC
{
  /// <summary>
  /// Class WindowControl
  /// Controls the windows
  /// </summary>
  public class WindowControl
  {
    //--[Objects]---------------------------------------------------------------
    private MainForm mainForm;
    //--[Reference Variables]---------------------------------------------------
	public ArrayList Windows=new ArrayList();
    //
    public string ActiveWindow;
    //
    private TabControl tabControl;
    //
    public bool isLoaded;
    
    //--[Function: WindowControl(MainForm _mainForm)]-------------------------
	public WindowControl(MainForm _mainForm) {
      // Only stores the owning form, whose panel2, toolStrip1, colour table, fonts and shared
      // dictionaries are read and changed throughout. No controls exist until InitInterface runs,
      // and Windows starts as an empty list.
      this.mainForm=_mainForm;
	}

    //--[Function: InitInterface()]-------------------------------------------
	public void InitInterface() {
	  // The first layout is chosen from mainForm.UseTabs; later switches go through
	  // ChangeInterface, which rebuilds every window in the other layout.
	  if (mainForm.UseTabs) {
        InitTabs();
	  }
	  else {
        InitWindows();
	  }

	  // isLoaded becomes true only after the chosen layout's containers exist.
	  this.isLoaded=true;
	}

    //--[Function: InitTabs()]------------------------------------------------
    public void InitTabs() {
      // The tab strip gets one shared context menu whose only item, Close Tab, runs CloseTab,
      // which acts on the currently selected tab rather than on the tab under the mouse.
      ContextMenu ctxMainMenu;
      MenuItem toolStripMenuItem;

      toolStripMenuItem=new MenuItem();
      toolStripMenuItem.Name="toolStripMenuItem";
      toolStripMenuItem.Text="Close Tab";
      toolStripMenuItem.Click += new EventHandler(this.CloseTab);
      ctxMainMenu=new ContextMenu(new MenuItem[] { toolStripMenuItem });
      ctxMainMenu.Name="contextMenuStrip";

      // The single tab control fills panel2; every channel, query and server page is added to it
      // later by AddWindow.
      this.tabControl=new TabControl();
      this.tabControl.Dock=DockStyle.Fill;
      this.tabControl.Location=new Point(0, 0);
      this.tabControl.Name="tabControl";
      this.tabControl.SelectedIndex=0;
      this.tabControl.Size=new Size(281, 166);
      this.tabControl.TabStop=false;
      // Selecting a page runs ChangeFocus, which resets the page colour and moves focus into that
      // page's input box.
      this.tabControl.SelectedIndexChanged += new EventHandler(this.ChangeFocus);
      // Owner drawing makes TabControl_DrawItem paint each page title in the page's own Font and
      // ForeColor, which is how colours set through SetWindowForeColor become visible on the tabs.
      this.tabControl.DrawMode=TabDrawMode.OwnerDrawFixed;
      this.tabControl.DrawItem += new DrawItemEventHandler(this.TabControl_DrawItem);
      this.tabControl.ContextMenu=ctxMainMenu;

      this.mainForm.panel2.Controls.Add(this.tabControl);
    }

    //--[Function: InitWindows()]---------------------------------------------
    public void InitWindows() {
      // Window mode needs only the label strip shown here; the forms themselves and their labels
      // are created one by one by AddWindow.
      this.mainForm.toolStripContainer1.Visible=true;
      this.mainForm.toolStrip1.Visible=true;
    }

    //--[Function: ChangeInterface()]-----------------------------------------
    public void ChangeInterface(bool _UseTabs) {
	    // While InterFaceChange is true, CloseWindow and ChangeFocus return at once, so disposing
	    // the old forms or tab control below neither parts channels, disconnects servers, drops
	    // shared entries nor moves focus.
	    mainForm.InterFaceChange=true;

        // Make sure selected window exsits and clients are open
        string[] Fields;
        // WindowName and WindowName2 become AddWindow's target and server arguments; WindowTitle
        // carries a server window's title across; WindowText2 remembers the selected window so it
        // can be selected again in the new layout.
        string WindowName="";
        string WindowName2="";
        string WindowTitle="";
        string WindowText="";
        string WindowText2="";
        int i=-1;
        FormWindow thisWindow=null;

	    if (_UseTabs) {
          // Switching to tabs: the tab control is built first, every form is recreated as a page
          // and given its users and topic, and only then are the forms and strip labels disposed.
          InitTabs();

          // Ensure visible window is valid
          if (this.ActiveWindow==null) {
            // With no ActiveWindow recorded yet, the first form in Windows is treated as the
            // selected one.
            thisWindow=(FormWindow)this.Windows[0];
            WindowText2=thisWindow.Name;
          }
          else {
            WindowText2=this.ActiveWindow;
          }

          for (int iWindow=0; iWindow<Windows.Count; iWindow++) {
            thisWindow=(FormWindow)this.Windows[iWindow];
            // Channel and query keys carry the server after '¦'. The display name comes from the
            // form title, which holds 'name - topic' when the topic box is hidden. Example: Name
            // '#chan¦srv', Text '#chan - hello', ShowTopic false gives WindowName '#chan' and
            // WindowName2 'srv'.
            if ((thisWindow.Name.StartsWith("#")) || (thisWindow.Name.StartsWith("!"))) {
              Fields=thisWindow.Name.Split(new char[] { '¦' });
              // A key that does not split into exactly two fields leaves both names empty, so that
              // form gets no page.
              if (Fields.Length==2) {
                if (thisWindow.Name.StartsWith("#")) {
                  if (this.mainForm.ShowTopic==false) {
                    i=thisWindow.Text.IndexOf(" - ");
                    if (i>-1) {
                      WindowName=thisWindow.Text.Substring(0, i);
                    }
                    else {
                      WindowName=thisWindow.Text.Trim();
                    }
                  }
                  else {
                    WindowName=thisWindow.Text.Trim();
                  }
                }
                else {
                  if (this.mainForm.ShowTopic==false) {
                    i=thisWindow.Text.IndexOf(" - ");
                    if (i>-1) {
                      // Queries keep their '!' prefix so AddWindow treats the name as a query and
                      // builds the key '!nick¦server' from it.
                      WindowName="!"+thisWindow.Text.Substring(0, i);
                    }
                    else {
                      WindowName="!"+thisWindow.Text.Trim();
                    }
                  }
                  else {
                    WindowName="!"+thisWindow.Text.Trim();
                  }
                }
                WindowName2=Fields[1];
              }
              else {
                WindowName="";
                WindowName2="";
              }
            }
            else {
              // A server form: both AddWindow names are its key, which makes AddWindow see target
              // equal to server and build a server page; the title part before ' - ' is kept to
              // relabel that page below.
              i=thisWindow.Text.IndexOf(" - ");
              if (i>-1) {
                WindowTitle=thisWindow.Text.Substring(0, i);
              }
              else {
                WindowTitle=thisWindow.Text.Trim();
              }
              WindowName=thisWindow.Name;
              WindowName2=thisWindow.Name;
            }

            if ((WindowName!="") && (WindowName2!="")) {
              // Creates the page with focus. For a channel, the ChannelControl already registered
              // under the key is reused, because AddWindow creates one only when none exists, so
              // users and topic are still available to copy.
              AddWindow(WindowName, WindowName2, true, true, "", 0);

              if (thisWindow.Name.StartsWith("#")) {
                ChannelControl Channel=this.mainForm.Channel(thisWindow.Name);
                if (Channel!=null) {
                  // The new page's split container is control 0 and its user list is the first
                  // control of Panel2, following AddWindow's build order; each user is added by
                  // ChannelNick.
                  if ((tabControl.TabPages.ContainsKey(thisWindow.Name)) && (tabControl.TabPages[thisWindow.Name].Controls.Count>0)) {
                    SplitContainer spThis=(SplitContainer)tabControl.TabPages[thisWindow.Name].Controls[0];
                    if (spThis.Panel2.Controls.Count>0) {
                      ListBox lbThis=(ListBox)spThis.Panel2.Controls[0];

                      foreach (string key in Channel.Users.Keys) {
                        ChannelControl.User User=(ChannelControl.User)Channel.Users[key];
                        if (User!=null) {
                          lbThis.Items.Add(User.ChannelNick);
                        }
                        User=null;
                      }
                      lbThis=null;
                    }
                    spThis=null;
                  }

                  // Control 2 is the topic box, which only non-server pages have; it receives the
                  // channel's stored topic.
                  if ((tabControl.TabPages.ContainsKey(thisWindow.Name)) && (tabControl.TabPages[thisWindow.Name].Controls.Count>2)) {
                    TextBox txtThis=(TextBox)tabControl.TabPages[thisWindow.Name].Controls[2];
                    if (txtThis!=null) {
                      txtThis.Text=Channel.Topic;
                    }
                    txtThis=null;
                  }
                }
              }
              else if (thisWindow.Name.StartsWith("!")) {
                // For a query, the topic text is taken from the topic box found by GetTopicTextBox
                // when that box has text; otherwise the part of the form title after the first ' -
                // ' is used. Example: title 'nick - id@host' gives 'id@host', since ' - ' is three
                // characters long.
                TextBox txtTop=GetTopicTextBox(thisWindow.Name);
                if ((txtTop!=null) && (txtTop.Text!="")) {
                  if ((tabControl.TabPages.ContainsKey(thisWindow.Name)) && (tabControl.TabPages[thisWindow.Name].Controls.Count>2)) {
                    TextBox txtThis=(TextBox)tabControl.TabPages[thisWindow.Name].Controls[2];
                    if (txtThis!=null) {
                      txtThis.Text=txtTop.Text;
                    }
                    txtThis=null;
                  }
                }
                else {
                  i=thisWindow.Text.IndexOf(" - ");
                  if ((i>-1) && (tabControl.TabPages.ContainsKey(thisWindow.Name)) && 
                    (tabControl.TabPages[thisWindow.Name].Controls.Count>2)) {
                    TextBox txtThis=(TextBox)tabControl.TabPages[thisWindow.Name].Controls[2];
                    if (txtThis!=null) {
                      txtThis.Text=thisWindow.Text.Substring(i+3);
                    }
                    txtThis=null;
                  }
                }
                txtTop=null;
              }
              else if ((WindowTitle!="") && (tabControl.TabPages.ContainsKey(thisWindow.Name))) {
                // Server pages are relabelled with the title part before ' - ', keeping the
                // leading space every tab label has.
                tabControl.TabPages[thisWindow.Name].Text=" "+WindowTitle;
              }
            }
            // Per-form working values are reset so a skipped form cannot reuse the previous form's
            // names.
            thisWindow=null;
            WindowName="";
            WindowName2="";
            WindowText="";
            WindowTitle="";
          }

          // Cleanup non-tabs
          for (int iWindow=0; iWindow<Windows.Count; iWindow++) {
            // Forms are disposed only after all pages exist, because the loop above reads their
            // titles and controls; their Disposed handler, CloseWindow, does nothing while
            // InterFaceChange is set.
            thisWindow=(FormWindow)this.Windows[iWindow];
            if (thisWindow!=null) {
              thisWindow.Dispose();
            }
            thisWindow=null;
          }

          // Cleanup non-tabs
          ToolStripItem[] toolStrip1Items=new ToolStripItem[this.mainForm.toolStrip1.Items.Count];
          this.mainForm.toolStrip1.Items.CopyTo(toolStrip1Items, 0);
          for (int iWindow=0; iWindow<toolStrip1Items.Length; iWindow++) {
            ToolStripControlHost tscWindow=((ToolStripControlHost)this.mainForm.toolStrip1.Items[toolStrip1Items[iWindow].Name]);
            if (tscWindow!=null) {
              tscWindow.Dispose();
            }
            tscWindow=null;
          }
          toolStrip1Items=null;

          // The label strip is hidden and MDI mode is turned off; panel2, which holds the tab
          // control, becomes the visible area.
          this.mainForm.toolStrip1.Visible=false;
          this.mainForm.IsMdiContainer=false;
          this.mainForm.panel2.Visible=true;

          // Windows is left null for tab mode; the switch back to windows creates a new list
          // before anything reads it.
          this.Windows.Clear();
          this.Windows=null;

          // The page built for the window that was active is selected again, if a page with that
          // key was made.
          if ((WindowText2!="") && (this.tabControl.TabPages.ContainsKey(WindowText2))) {
            this.tabControl.SelectedTab=this.tabControl.TabPages[WindowText2];
          }
	    }
	    else {
          // Switching to windows: a new list is made, the strip shown and MDI mode turned on, then
          // one form is built per page before the tab control is disposed.
          this.Windows=new ArrayList();
          InitWindows();

          this.mainForm.IsMdiContainer=true;

          // Gather messages and create Windows
          WindowText2=this.tabControl.SelectedTab.Name;
          // Pages are walked in tab order, so the new forms and labels come out in the same order;
          // the selected page's key was remembered just above.
          for (int iWindow=0; iWindow<this.tabControl.TabCount; iWindow++) {
            WindowText=this.tabControl.TabPages[iWindow].Name;
            // Tab labels are ' '+display name, so trimming recovers the name; queries get their
            // '!' back because AddWindow strips it for display. Example: page '!nick¦srv' labelled
            // ' Nick' gives WindowName '!Nick' and WindowName2 'srv'.
            if ((WindowText.StartsWith("#")) || (WindowText.StartsWith("!"))) {
              Fields=WindowText.Split(new char[] { '¦' });
              if (Fields.Length==2) {
                if (WindowText.StartsWith("#")) {
                  WindowName=this.tabControl.TabPages[iWindow].Text.Trim();
                }
                else {
                  WindowName="!"+this.tabControl.TabPages[iWindow].Text.Trim();
                }
                WindowName2=Fields[1];
              }
              else {
				WindowName="";
                WindowName2="";
              }
            }
            else {
              // A server page's form title gets ' - ' plus the nick stored in mainForm.UserNicks
              // for that server key, when one is stored. Example: label ' Server' with stored nick
              // 'me' gives 'Server - me'.
              if (this.mainForm.UserNicks.ContainsKey(WindowText)) {
                WindowTitle=this.tabControl.TabPages[iWindow].Text.Trim()+" - "+(string)this.mainForm.UserNicks[WindowText];
              }
              else {
                WindowTitle=this.tabControl.TabPages[iWindow].Text.Trim();
              }
              WindowName=WindowText;
              WindowName2=WindowText;
            }
            if (WindowName!="" && WindowName2!="") {
				// _UseTabs false makes AddWindow build a FormWindow and a strip label; the new
				// form is then found again by key so users and topic can be copied into it.
				AddWindow(WindowName, WindowName2, false, true, "", 0);

				if (WindowText.StartsWith("#"))
				{
					 // Go find the new window
						     i=GetArrayObjectFromString(WindowText);
							 // GetArrayObjectFromString searches the new Windows list, which at
							 // this point holds only the forms built so far in this loop.
							 if (i>-1) {
							   thisWindow=(FormWindow)this.Windows[i];

								// Users
								ChannelControl Channel=this.mainForm.Channel(WindowText);
								if (Channel!=null) {
								  if (thisWindow.Controls.Count>0) {
									// Forms use the same control order as pages: split container
									// first, user list in Panel2, topic box at index 2.
									SplitContainer spThis=(SplitContainer)thisWindow.Controls[0];
									if (spThis.Panel2.Controls.Count>0) {
									  ListBox lbThis=(ListBox)spThis.Panel2.Controls[0];

									  foreach (string key in Channel.Users.Keys) {
										ChannelControl.User User=(ChannelControl.User)Channel.Users[key];
										if (User!=null) {
										  lbThis.Items.Add(User.ChannelNick);
										}
										User=null;
									  }
									  lbThis=null;
									}
									spThis=null;
								  }

								  // Topics
								  if (thisWindow.Controls.Count>2) {
									// The channel's stored topic goes into the new form's topic
									// box.
									TextBox txtThis=(TextBox)thisWindow.Controls[2];
									if (txtThis!=null) {
									  txtThis.Text=Channel.Topic;
									}
									txtThis=null;
								  }
								}
								thisWindow=null;
							 }
							i=-1;
				}
				else if (WindowText.StartsWith("!")) {
					// Go find the new window
							 i=GetArrayObjectFromString(WindowText);
							 if (i>-1) {
							   thisWindow=(FormWindow)this.Windows[i];
							   if (thisWindow!=null) {
								 // Topics
								 TextBox txtTop=GetTopicTextBox(WindowText);
								 // The query's topic text is copied from the box GetTopicTextBox
								 // finds under the page key, and only when that box has text.
								 if ((txtTop!=null) && (txtTop.Text!="") && (thisWindow.Controls.Count>2)) {
								   TextBox txtThis=(TextBox)thisWindow.Controls[2];
								   if (txtThis!=null) {
									 txtThis.Text=txtTop.Text;
								   }
								   txtThis=null;
								 }
								 txtTop=null;
							   }
							   thisWindow=null;
							 }
							i=-1;
				}
				else if (WindowTitle!="") {
					// Go find the new window
						     i=GetArrayObjectFromString(WindowText);
						     if (i>-1) {
							   thisWindow=(FormWindow)this.Windows[i];
							   if (thisWindow!=null) {
								 // Server forms take the title assembled above from the page label
								 // and the stored nick.
								 thisWindow.Text=WindowTitle;
							   }
							   thisWindow=null;
							 }
							i=-1;
				}
	          }
	          thisWindow=null;
	          WindowName="";
	          WindowName2="";
	          WindowText="";
	          WindowTitle="";
	        }

	        // The tab control is disposed only after every page has been read into a form, and
	        // panel2 is emptied afterwards.
	        this.mainForm.panel2.Visible=false;

	        this.tabControl.Dispose();
	        this.tabControl=null;
	        this.mainForm.panel2.Controls.Clear();

            if (WindowText2!="") {
              // The form matching the previously selected page becomes ActiveWindow, its strip
              // label gets the Fixed3D border and every other label none, the same marking
              // ChangeFocus applies.
              int Index=GetArrayObjectFromString(WindowText2);
              if (Index>-1) {
                thisWindow=(FormWindow)this.Windows[Index];
                if (thisWindow!=null) {
                  this.ActiveWindow=thisWindow.Name;

                  for (int i2=0; i2<this.mainForm.toolStrip1.Items.Count; i2++) {
                    ToolStripControlHost tscWindow=((ToolStripControlHost)this.mainForm.toolStrip1.Items[i2]);
                    if ((tscWindow!=null) && (tscWindow.Control!=null)) {
                      Label lblThis=(Label)tscWindow.Control;
                      if (lblThis!=null) {
                        if (lblThis.Name.ToLower()==thisWindow.Name.ToLower()) {
                          lblThis.BorderStyle=BorderStyle.Fixed3D;
                        }
                        else {
                          lblThis.BorderStyle=BorderStyle.None;
                        }
                      }
                      lblThis=null;
                    }
                    tscWindow=null;
                  }
                }
              }
            }
	    }
        // Handlers resume their normal behaviour only once the whole switch has finished.
        mainForm.InterFaceChange=false;
	}

    //--[Function: GetArrayObjectFromString(string _Name)]--------------------
	public int GetArrayObjectFromString(string _Name) {
      // Linear, case-insensitive search of Windows by form Name, returning the index of the last
      // match or -1. Every name-based lookup in window mode goes through it, and because AddWindow
      // inserts forms and labels at the same index, the result also indexes toolStrip1. Example:
      // with forms 'srv' and '#a¦srv', '#A¦SRV' returns 1.
      int Return=-1;
      FormWindow thisDoc;
      for (int i=0; i<Windows.Count; i++) {
        thisDoc=(FormWindow)this.Windows[i];
        if ((thisDoc!=null) && (thisDoc.Name.ToLower()==_Name.ToLower())) {
          Return=i;
        }
      }
      return Return;
	}

    //--[Function: AddWindow(string _Element, string _Element2, bool _UseTabs, bool _Focus, string _Server, int _Port)]
	public void AddWindow(string _Element, string _Element2, bool _UseTabs, bool _Focus, string _Server, int _Port)
	{
      // Initialize Variables
	  FormWindow thisDoc=null;
      // _Element is the target ('#chan', '!nick') or the server name, _Element2 the server,
      // _UseTabs picks page or form, and _Server and _Port go only to a new FormWindow. Keys join
      // the lower-cased _Element to _Element2 as given.
      TabPage thisTab=null;
      TextBox txtTopic=null;
      TextBox txtInput=null;
      ListBox lbThis=null;
      RichTextBox rtbMessages=null;
      SplitContainer split=null;
      bool isServer=false;
      // name keeps the caller's casing for display, while _Element is lower-cased for every key
      // built below.
      string name=_Element;

      _Element=_Element.ToLower();

      // Create Channel
      if (_Element.StartsWith("!")) {
        // Queries show the nick without its '!' prefix.
        name=name.Substring(1);
      }
      else if ((_Element.StartsWith("#")) && (this.mainForm.Channel(_Element+"¦"+_Element2)==null)) {
        // A channel gets a ChannelControl only when none exists under the key, so re-adding a
        // window, as ChangeInterface does, reuses the existing users and topic. Its TopicChanged
        // event updates this window's title or topic box.
        ChannelControl channel=new ChannelControl(this.mainForm, _Element, _Element2, name);
        channel.TopicChanged += new EventHandler(this.TopicChanged);
        this.mainForm.Channels.Add(_Element+"¦"+_Element2, channel);
      }

      // Detect Server
      if (_Element==_Element2.ToLower()) {
        // A window whose target equals its server is a server window: its key is the server name
        // alone, it gets no topic box and no user list.
        isServer=true;
      }

      // Create History/Messages
      ArrayList messages=new ArrayList(this.mainForm.ConfMsgs);
      ArrayList history=new ArrayList();
      if (isServer==false) {
        if (!this.mainForm.History.ContainsKey(_Element+"¦"+_Element2)) {
          this.mainForm.History.Add(_Element+"¦"+_Element2, history);
        }
        if (!this.mainForm.Messages.ContainsKey(_Element+"¦"+_Element2)) {
          this.mainForm.Messages.Add(_Element+"¦"+_Element2, messages);
        }
      }
      else {
        // Server windows store their lists under the bare server name instead of a joined key.
        if (!this.mainForm.History.ContainsKey(_Element)) {
          this.mainForm.History.Add(_Element, history);
        }
        if (!this.mainForm.Messages.ContainsKey(_Element)) {
          this.mainForm.Messages.Add(_Element, messages);
        }
      }

      // Create Window/Tab
      if (_UseTabs) {
        // Create Menu
        MenuItem toolStripMenuItem=new MenuItem();
        toolStripMenuItem.Name="toolStripMenuItem";
        toolStripMenuItem.Text="Close Tab";
        toolStripMenuItem.Click += new EventHandler(this.CloseTab);
        ContextMenu ctxMainMenu=new ContextMenu(new MenuItem[] { toolStripMenuItem });
        ctxMainMenu.Name="contextMenuStrip";

        // Create TabPage
        if (!isServer) {
          // Channel and query pages are labelled ' '+name in regular type and keyed by the full
          // key; the server page is labelled ' Server' in bold and keyed by the server name.
          thisTab=new TabPage(" "+name);
          thisTab.Font=new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular);
          thisTab.Name=_Element+"¦"+_Element2;
        }
        else {
          thisTab=new TabPage(" Server");
          thisTab.Font=new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
          thisTab.Name=_Element;
        }
        // Colour 23 of mainForm.Colors is also the one ChangeFocus and ChangeWindow restore when a
        // window is selected.
        thisTab.ForeColor=(Color)this.mainForm.Colors[23];
        thisTab.TabStop=false;
        thisTab.Location=new Point(4, 22);
        thisTab.Padding=new Padding(3);
        thisTab.Size=new Size(273, 161);
      }
      else {
        // In window mode the form's Name is the key and its title the display name, or 'Server'
        // for a server window.
        string NewNick="";
        string WindowText="";
        if (isServer==false) {
          NewNick=name;
          WindowText=_Element+"¦"+_Element2;
        }
        else {
          NewNick="Server";
          WindowText=_Element;
        }
        // Create Window
        thisDoc=new FormWindow(WindowText, this.mainForm, _Server, _Port);
        thisDoc.Text=NewNick;
        thisDoc.ClientSize=new Size(500, 400);
        // Disposing the form runs CloseWindow, which parts or disconnects and removes the window's
        // shared entries; activating it runs ChangeFocus.
        thisDoc.Disposed += new EventHandler(CloseWindow);
        thisDoc.Activated += new EventHandler(this.ChangeFocus);
        // The input box does not accept Return, so Enter in this form presses the main form's
        // SendButton through AcceptButton.
        thisDoc.AcceptButton=this.mainForm.SendButton;
        // Form_Resize hides a minimized MDI child; ChangeWindow, SetSelectedWindow and the Restore
        // menu make it visible again.
        thisDoc.Resize += new EventHandler(this.Form_Resize);
      }

      // Create UserTab Context Menu
      if (_Element.StartsWith("#")) {
        // Channel windows get a user-list context menu. Each command item carries its command in
        // Tag, and UserMenu_Click sends '/'+Tag+' '+selected nick through mainForm.ParseOutput;
        // item names carry the channel after '¦'.
        MenuItem UserListTab=new MenuItem();
        UserListTab.Name="MenuStrip¦"+_Element;
        UserListTab.Text="Open Tab";
        UserListTab.Click += new EventHandler(this.UserMenu_OpenUserTab);

        MenuItem UserListInfo1=new MenuItem();
        UserListInfo1.Name="InfoMenu1¦"+_Element;
        UserListInfo1.Text="Whois";
        UserListInfo1.Tag="whois";
        UserListInfo1.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserListInfo2=new MenuItem();
        UserListInfo2.Name="InfoMenu2¦"+_Element;
        UserListInfo2.Text="Who";
        UserListInfo2.Tag="who";
        UserListInfo2.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserListInfo3=new MenuItem();
        UserListInfo3.Name="InfoMenu3¦"+_Element;
        UserListInfo3.Text="Whowas";
        UserListInfo3.Tag="whowas";
        UserListInfo3.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserInfoItem=new MenuItem();
        UserInfoItem.Name="MenuStrip2¦"+_Element;
        UserInfoItem.Text="Info";
        UserInfoItem.MenuItems.AddRange(new MenuItem[] { UserListInfo1, UserListInfo2, UserListInfo3 });

        MenuItem UserListOperator1=new MenuItem();
        UserListOperator1.Name="OperatorMenu1¦"+_Element;
        UserListOperator1.Text="Kill";
        UserListOperator1.Tag="kill";
        UserListOperator1.Click += new EventHandler(this.UserMenu_Click);

        // Items whose Text is '-' are drawn as menu separators and have no handler.
        MenuItem UserListOperatorSep1=new MenuItem();
        UserListOperatorSep1.Name="MenuSep1¦"+_Element;
        UserListOperatorSep1.Text="-";

        MenuItem UserListOperator2=new MenuItem();
        UserListOperator2.Name="OperatorMenu2¦"+_Element;
        UserListOperator2.Text="Kick";
        UserListOperator2.Tag="kick";
        UserListOperator2.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserListOperator3=new MenuItem();
        UserListOperator3.Name="OperatorMenu3¦"+_Element;
        UserListOperator3.Text="Ban";
        UserListOperator3.Tag="ban";
        UserListOperator3.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserListOperator4=new MenuItem();
        UserListOperator4.Name="OperatorMenu4¦"+_Element;
        UserListOperator4.Text="Kick/Ban";
        UserListOperator4.Tag="kickban";
        UserListOperator4.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserListOperatorSep2=new MenuItem();
        UserListOperatorSep2.Name="MenuSep2¦"+_Element;
        UserListOperatorSep2.Text="-";

        MenuItem UserListOperator5=new MenuItem();
        UserListOperator5.Name="OperatorMenu5¦"+_Element;
        UserListOperator5.Text="Give Op";
        UserListOperator5.Tag="op";
        UserListOperator5.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserListOperator6=new MenuItem();
        UserListOperator6.Name="OperatorMenu6¦"+_Element;
        UserListOperator6.Text="Take Op";
        UserListOperator6.Tag="deop";
        UserListOperator6.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserListOperatorSep3=new MenuItem();
        UserListOperatorSep3.Name="MenuSep3¦"+_Element;
        UserListOperatorSep3.Text="-";

        MenuItem UserListOperator7=new MenuItem();
        UserListOperator7.Name="OperatorMenu7¦"+_Element;
        UserListOperator7.Text="Give Voice";
        UserListOperator7.Tag="voice";
        UserListOperator7.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserListOperator8=new MenuItem();
        UserListOperator8.Name="OperatorMenu8¦"+_Element;
        UserListOperator8.Text="Take Voice";
        UserListOperator8.Tag="devoice";
        UserListOperator8.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserOperatorItem=new MenuItem();
        UserOperatorItem.Name="MenuStrip3¦"+_Element;
        UserOperatorItem.Text="Operate";
        UserOperatorItem.MenuItems.AddRange(new MenuItem[] 
          { UserListOperator1, 
            UserListOperatorSep1, 
            UserListOperator2, 
            UserListOperator3, 
            UserListOperator4, 
            UserListOperatorSep2, 
            UserListOperator5, 
            UserListOperator6, 
            UserListOperatorSep3, 
            UserListOperator7, 
            UserListOperator8
          });

        MenuItem UserListCTCP1=new MenuItem();
        UserListCTCP1.Name="CTCPMenu1¦"+_Element;
        UserListCTCP1.Text="Version";
        UserListCTCP1.Tag="version";
        UserListCTCP1.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserListCTCP2=new MenuItem();
        UserListCTCP2.Name="CTCPMenu2¦"+_Element;
        UserListCTCP2.Text="Ping";
        UserListCTCP2.Tag="ping";
        UserListCTCP2.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserListCTCP3=new MenuItem();
        UserListCTCP3.Name="CTCPMenu3¦"+_Element;
        UserListCTCP3.Text="Time";
        UserListCTCP3.Tag="time";
        UserListCTCP3.Click += new EventHandler(this.UserMenu_Click);

        MenuItem UserCTCPItem=new MenuItem();
        UserCTCPItem.Name="MenuStrip4¦"+_Element;
        UserCTCPItem.Text="CTCP";
        UserCTCPItem.MenuItems.AddRange(new MenuItem[] { UserListCTCP1, UserListCTCP2, UserListCTCP3 });

        MenuItem UserListDCC=new MenuItem();
        UserListDCC.Name="MenuStrip4¦"+_Element;
        UserListDCC.Text="DCC";

        MenuItem UserListSlap=new MenuItem();
        UserListSlap.Name="MenuStrip6¦"+_Element;
        UserListSlap.Text="SLAP!";
        UserListSlap.Tag="slap";
        UserListSlap.Click += new EventHandler(this.UserMenu_Click);

        ContextMenu UserMenu=new ContextMenu(new MenuItem[] 
          {
            UserListTab, 
            UserInfoItem,
            UserOperatorItem, 
            UserCTCPItem,
            UserListDCC,
            UserListSlap
          });
        UserMenu.Name="UserMenu¦"+_Element;

        // The user list fills Panel2 and is only created for channels; double-click opens a query
        // through UserMenu_OpenUserTab, the same handler as Open Tab.
        lbThis=new ListBox();
        lbThis.Dock=DockStyle.Fill;
        lbThis.FormattingEnabled=true;
        lbThis.Location=new Point(0, 0);
        lbThis.Font=new Font(this.mainForm.MsgFont, (float)this.mainForm.MsgFontSize, FontStyle.Regular);
        lbThis.MultiColumn=false;
        lbThis.Name="lb¦"+_Element;
        lbThis.ScrollAlwaysVisible=false;
        lbThis.AutoSize=true;
        // Sorted orders entries by their displayed text, status prefix included, so entries
        // starting with '@' sort apart from plain nicks.
        lbThis.Sorted=true;
        lbThis.Size=new Size(100, 212);
        lbThis.DoubleClick += new EventHandler(this.UserMenu_OpenUserTab);
        lbThis.ContextMenu=UserMenu;
        lbThis.TabStop=false;
        lbThis.BackColor=(Color)this.mainForm.Colors[27];
        lbThis.ForeColor=(Color)this.mainForm.Colors[28];
        lbThis.BorderStyle=BorderStyle.None;
      }

      // Create Topic TextBox
      txtTopic=new TextBox();
      // The topic box is docked to the top and never takes the Tab focus stop; it is filled from
      // the channel topic by TopicChanged.
      txtTopic.TabStop=false;
      txtTopic.AutoSize=false;
      txtTopic.Dock=DockStyle.Top;
      txtTopic.Location=new Point(0, 0);
      txtTopic.Font=new Font(this.mainForm.MsgFont, (float)this.mainForm.MsgFontSize, FontStyle.Regular);
      txtTopic.Size=new Size(292, 19);
      txtTopic.Name="Topic¦"+_Element;
      txtTopic.Multiline=false;
      // Query topic boxes are read-only.
      if (_Element.StartsWith("!")) {
        txtTopic.ReadOnly=true;
      }
      txtTopic.BackColor=(Color)this.mainForm.Colors[29];
      txtTopic.ForeColor=(Color)this.mainForm.Colors[30];
      // In window mode with ShowTopic off the box is hidden, because the topic is then shown in
      // the title as 'name - topic'; ConvertTopic moves it back when ShowTopic changes.
      if ((_UseTabs==false) && (this.mainForm.ShowTopic==false)) {
        txtTopic.Visible=false;
      }

      // Create Input TextBox
      txtInput=new TextBox();
      // The input box is docked to the bottom and is the only control here with a tab stop.
      txtInput.TabStop=true;
      txtInput.AutoSize=false;
      txtInput.Dock=DockStyle.Bottom;
      txtInput.Location=new Point(0, 0);
      txtInput.Size=new Size(292, 19);
      txtInput.Name="Input¦"+_Element;
      txtInput.Font=new Font(this.mainForm.MsgFont, (float)this.mainForm.MsgFontSize, FontStyle.Regular);
      txtInput.BackColor=(Color)this.mainForm.Colors[29];
      txtInput.ForeColor=(Color)this.mainForm.Colors[30];
      // AcceptsTab keeps the Tab key in the box, and TextBox_Pressed then drops the tab character;
      // KeyDown goes to mainForm.Input_Changed and the wheel scrolls the message box through
      // Input_MouseWheel.
      txtInput.AcceptsTab=true;
      txtInput.Multiline=true;
      txtInput.AcceptsReturn=false;
      txtInput.KeyPress += new KeyPressEventHandler(this.TextBox_Pressed);
      txtInput.KeyDown += new KeyEventHandler(this.mainForm.Input_Changed);
      txtInput.GotFocus += new EventHandler(this.TextBox_GotFocus);
      txtInput.MouseWheel += new MouseEventHandler(this.Input_MouseWheel);

      // Create Messages RTB
      rtbMessages=new RichTextBox();
      // The message view is read-only and has no tab stop, so keyboard focus stays on the input
      // box.
      rtbMessages.TabStop=false;
      rtbMessages.BorderStyle=BorderStyle.None;
      rtbMessages.Dock=DockStyle.Fill;
      rtbMessages.Location=new Point(3, 3);
      rtbMessages.Padding=new Padding(5, 5, 5, 5);
      rtbMessages.Name="rtb¦"+_Element;
      rtbMessages.Size=new Size(267, 155);
      rtbMessages.Text="";
      // DetectUrls makes links clickable and OpenLink opens them after GetWebLink accepts them.
      rtbMessages.DetectUrls=true;
      rtbMessages.LinkClicked += new LinkClickedEventHandler(this.OpenLink);
      rtbMessages.HideSelection=true;
      rtbMessages.ReadOnly=true;
      rtbMessages.BackColor=(Color)this.mainForm.Colors[22];
      rtbMessages.ForeColor=(Color)this.mainForm.Colors[17];
      // Click and mouse-up both run Messages_MouseClick, which returns focus to the input box;
      // mouse movement rebuilds the context menu for the word under the pointer.
      rtbMessages.MouseClick += new MouseEventHandler(this.Messages_MouseClick);
      rtbMessages.MouseUp += new MouseEventHandler(this.Messages_MouseClick);
      rtbMessages.KeyUp += new KeyEventHandler(this.Messages_KeyUp);
      rtbMessages.MouseMove += new MouseEventHandler(this.Messages_MouseMove);

      // Create SplitContainer
      split=new SplitContainer();
      // Panel1 holds the messages and Panel2 the user list.
      split.TabStop=false;
      split.Dock=DockStyle.Fill;
      split.Location=new Point(0, 0);
      split.Name="sp¦"+_Element;
      split.Size=new Size(292, 266);
      split.SplitterDistance=224;
      split.Text="";
      split.BorderStyle=BorderStyle.Fixed3D;
      split.Panel1.Controls.Add(rtbMessages);
      // Server and query windows collapse Panel2, since they have no user list; only channels add
      // lbThis.
      if ((isServer==true) || (_Element.StartsWith("!"))) {
        split.Panel2Collapsed=true;
      }
      else {
        split.Panel2.Controls.Add(lbThis);
        split.BackColor=(Color)this.mainForm.Colors[27];
        split.ForeColor=(Color)this.mainForm.Colors[28];
      }

      // Controls go in as split (index 0), input (1) and topic (2); GetRichTextBox, GetListBox,
      // GetInputTextBox and GetTopicTextBox depend on these indexes. Server pages stop at two
      // controls.
      if (_UseTabs) {
        // Add Controls to Tab
        thisTab.Controls.Add(split);
        thisTab.Controls.Add(txtInput);
        if (!isServer) {
          thisTab.Controls.Add(txtTopic);
          // Placement: a server tab named _Element2 starts a run, each following channel or query
          // tab extends it, and any other server tab ends it; the page goes after the run.
          // Example: tabs [srvA, #x¦srvA, srvB], adding for srvA gives insertPoint 1 and the page
          // becomes index 2.
          bool tabPositionFound=false;
          int insertPoint=-1;
          for (int iTab=0; iTab<tabControl.TabPages.Count; iTab++) {
            // Channel or server, set catch
            if ((tabControl.TabPages[iTab].Name.ToLower().StartsWith("#")==false) &&
              (tabControl.TabPages[iTab].Name.ToLower().StartsWith("!")==false)) {
              if (tabControl.TabPages[iTab].Name.ToLower()==_Element2.ToLower()) {
                tabPositionFound=true;
                insertPoint=iTab;
              }
              else {
                tabPositionFound=false;
              }
            }
            else {
              // Window, capture position
              if (tabPositionFound==true) {
                insertPoint=iTab;
              }
            }
          }

          // Add Tab
          if (insertPoint!=-1) {
            tabControl.TabPages.Insert(insertPoint+1, thisTab);
          }
        }
        else {
          // Server pages are appended after all existing pages.
          tabControl.TabPages.Add(thisTab);
        }

        // Focus
        if (_Focus) {
          // The message-box menu is built before selection; selecting the page fires
          // SelectedIndexChanged and therefore ChangeFocus.
          RefreshChannelMenu(thisTab.Name, 0, "");
          SetSelectedWindow(thisTab.Name);
        }
	  }
      else {
        // Create Controls
        MenuItem mnuClose1=new MenuItem();
        // Each window-menu item's Name is the window key, or the server name for a server window,
        // and the Menu_ handlers look the form up with it.
        mnuClose1.Name=(_Element!=_Element2?_Element+"¦"+_Element2:_Element);
        mnuClose1.Text="Restore";
        mnuClose1.Click += new EventHandler(Menu_RestoreWindow);
        MenuItem mnuClose2=new MenuItem();
        mnuClose2.Name=(_Element!=_Element2?_Element+"¦"+_Element2:_Element);
        mnuClose2.Text="Minimize";
        mnuClose2.Click += new EventHandler(Menu_MinimizeWindow);
        MenuItem mnuClose3=new MenuItem();
        mnuClose3.Name=(_Element!=_Element2?_Element+"¦"+_Element2:_Element);
        mnuClose3.Text="Maximize";
        mnuClose3.Click += new EventHandler(Menu_MaximizeWindow);
        MenuItem mnuClose4=new MenuItem();
        mnuClose4.Name=(_Element!=_Element2?_Element+"¦"+_Element2:_Element);
        mnuClose4.Text="-";
        MenuItem mnuClose5=new MenuItem();
        mnuClose5.Name=(_Element!=_Element2?_Element+"¦"+_Element2:_Element);
        mnuClose5.Text="Previous";
        mnuClose5.Click += new EventHandler(Menu_PreviousWindow);
        MenuItem mnuClose6=new MenuItem();
        mnuClose6.Name=(_Element!=_Element2?_Element+"¦"+_Element2:_Element);
        mnuClose6.Text="Next";
        mnuClose6.Click += new EventHandler(Menu_NextWindow);
        MenuItem mnuClose7=new MenuItem();
        mnuClose7.Name=(_Element!=_Element2?_Element+"¦"+_Element2:_Element);
        mnuClose7.Text="-";
        MenuItem mnuClose8=new MenuItem();
        mnuClose8.Name=(_Element!=_Element2?_Element+"¦"+_Element2:_Element);
        mnuClose8.Text="Dock/Undock";
        mnuClose8.Click += new EventHandler(Menu_DockWindow);
        MenuItem mnuClose9=new MenuItem();
        mnuClose9.Name=(_Element!=_Element2?_Element+"¦"+_Element2:_Element);
        mnuClose9.Text="-";
        MenuItem mnuClose10=new MenuItem();
        mnuClose10.Name=(_Element!=_Element2?_Element+"¦"+_Element2:_Element);
        mnuClose10.Text="Close";
        mnuClose10.Click += new EventHandler(Menu_CloseWindow);
        ContextMenu mnuCloseMenu=new ContextMenu(new MenuItem[] 
          {
            mnuClose1, 
            mnuClose2, 
            mnuClose3, 
            mnuClose4, 
            mnuClose5, 
            mnuClose6, 
            mnuClose7, 
            mnuClose8, 
            mnuClose9, 
            mnuClose10
          });
        mnuCloseMenu.Name="Menu";

        // The strip label acts as the window's button: left-click runs ChangeWindow and
        // right-click shows the window menu. Its Name is the key, so ChangeFocus can match it to
        // the active form.
        Label lblThisTab=new Label();
        lblThisTab.AutoSize=true;
        lblThisTab.Location=new Point(0, 0);
        lblThisTab.Padding=new Padding(0, 0, 0, 0);
        lblThisTab.ForeColor=(Color)this.mainForm.Colors[23];
        lblThisTab.MouseClick += new MouseEventHandler(this.ChangeWindow);
        lblThisTab.ContextMenu=mnuCloseMenu;
        lblThisTab.FlatStyle=FlatStyle.System;
        if (isServer==false) {
          lblThisTab.Font=new Font(this.mainForm.Font.FontFamily, this.mainForm.Font.Size, FontStyle.Regular);
          lblThisTab.Name=_Element+"¦"+_Element2;
          // Labels are cut to NickMaxLength characters. Example: with NickMaxLength 9, a
          // 10-character name keeps its first 9, and a 9-character name is kept whole.
          if (name.Length>(this.mainForm.NickMaxLength-1)) {
            lblThisTab.Text=" "+name.Substring(0, this.mainForm.NickMaxLength);
          }
          else {
            lblThisTab.Text=" "+name;
          }
        }
        else {
          lblThisTab.Font=new Font(this.mainForm.Font.FontFamily, this.mainForm.Font.Size, FontStyle.Bold);
          lblThisTab.Text=" Server";
          lblThisTab.Name=_Element;
        }

        // The host carries the same key, so strip items can be found by name in SetWindowText,
        // SetWindowName and RemoveStripItem.
        ToolStripControlHost tscThisTab=new ToolStripControlHost(lblThisTab);
        if (isServer==false) {
          tscThisTab.Name=_Element+"¦"+_Element2;
        }
        else {
          tscThisTab.Name=_Element;
        }
        // The form becomes an MDI child of the main form; AttachDetachWindow can later make it a
        // top-level window.
        thisDoc.MdiParent=this.mainForm;
        thisDoc.Controls.Add(split);
        thisDoc.Controls.Add(txtInput);
        if (isServer==false) {
          thisDoc.Controls.Add(txtTopic);
          // Same placement idea as for tabs, over strip labels: a label named after the server
          // sets insertPoint, and channel and query labels after it move it on. Example: strip
          // [srvA, #x¦srvA], adding a channel of srvA gives insertPoint 1, so form and label go in
          // at index 2.
          bool tabPositionFound=false;
          int insertPoint=-1;
          for (int iWindow=0; iWindow<mainForm.toolStrip1.Items.Count; iWindow++) {
            ToolStripControlHost tscWindow=((ToolStripControlHost)this.mainForm.toolStrip1.Items[iWindow]);
            if ((tscWindow!=null) && (tscWindow.Control!=null)) {
              Label lblThis=(Label)tscWindow.Control;
              if (lblThis!=null) {
                // Channel or server, set catch
                if ((lblThis.Name.StartsWith("#")==false) && (lblThis.Name.StartsWith("!")==false)) {
                  if (lblThis.Name.ToLower()==_Element2.ToLower()) {
                    tabPositionFound=true;
                    insertPoint=iWindow;
                  }
                }
                else {
                  // Window, capture position
                  if (tabPositionFound==true) {
                    insertPoint=iWindow;
                  }
                }
              }
              lblThis=null;
            }
            tscWindow=null;
          }

          if (insertPoint!=-1) {
            // Form and label are inserted at the same index so Windows and the strip stay aligned;
            // when insertPoint+1 is past the end of Windows, insertPoint itself is used.
            if (insertPoint+1<=this.Windows.Count) {
              this.Windows.Insert(insertPoint+1, thisDoc);
              this.mainForm.toolStrip1.Items.Insert(insertPoint+1, tscThisTab);
            }
            else {
              this.Windows.Insert(insertPoint, thisDoc);
              this.mainForm.toolStrip1.Items.Insert(insertPoint, tscThisTab);
            }
          }
          else {
            this.Windows.Add(thisDoc);
            this.mainForm.toolStrip1.Items.Add(tscThisTab);
          }
        }
        else {
          // Server forms and labels are appended at the end of both lists.
          this.Windows.Add(thisDoc);
          this.mainForm.toolStrip1.Items.Add(tscThisTab);
        }

        // Focus
        if (_Focus) {
          // The form is shown first; the first form ever added also becomes ActiveWindow, then the
          // message-box menu is built and SetSelectedWindow restores and activates it.
          thisDoc.Show();
  	      if (Windows.Count==1) {
            ActiveWindow=thisDoc.Name;
          }
          RefreshChannelMenu(thisDoc.Name, 0, "");
          SetSelectedWindow(thisDoc.Name);
        }
	  }
	}

    //--[Function: RemoveWindow(string _Name)]--------------------------------
	public void RemoveWindow(string _Name) {
      // Tab mode removes the page and selects the one before it. Example: tabs [srv, #a, #b],
      // removing '#b' sets l1 to 1 and selects '#a'; removing the first tab leaves l1 at -1 and
      // the selection to the control.
      int l1=0;
      if (mainForm.UseTabs) {
        for (int i=0; i<tabControl.TabCount; i++) {
          if (tabControl.TabPages[i].Name.ToLower()==_Name.ToLower()) {
            l1=i-1;
          } 
        }
        tabControl.TabPages.Remove(tabControl.TabPages[_Name]);
        if ((l1>-1) && (l1<tabControl.TabPages.Count)) {
          tabControl.SelectedTab=tabControl.TabPages[l1];
        }
      }
      else {
        // Window mode only disposes the form; its Disposed handler, CloseWindow, does the parting
        // and the removal of shared entries.
        l1=GetArrayObjectFromString(_Name.ToLower());
        if ((l1>-1) && (l1<this.Windows.Count)) {
          FormWindow thisDoc=(FormWindow)this.Windows[l1];
          if (thisDoc!=null) {
            thisDoc.Dispose();
          }
        }
      }
	}

    //--[Subfunction: RemoveDock(string _Name)]-------------------------------
	private void RemoveDock(string _Name) {
	  // Drops every shared entry stored under the window key (history, messages and, for channels,
	  // the ChannelControl), then its strip host and its Windows slot; CloseWindow calls it after
	  // the form has been disposed.
	  if (this.mainForm.History.ContainsKey(_Name)) {
	    this.mainForm.History.Remove(_Name);
	  }
	  if (this.mainForm.Messages.ContainsKey(_Name)) {
	    this.mainForm.Messages.Remove(_Name);
	  }
	  if ((_Name.StartsWith("#")) && (this.mainForm.Channels.ContainsKey(_Name))) {
	    this.mainForm.Channels.Remove(_Name);
	  }

      // The strip host and the Windows entry are each found by name, without regard to case.
      RemoveStripItem(_Name.ToLower());
      int l1=GetArrayObjectFromString(_Name.ToLower());
      if ((l1>-1) && (l1<Windows.Count) && (l1<Windows.Count)) {
        Windows.RemoveAt(l1);
      }
	}

    //--[Subfunction: RemoveStripItem(string _Name)]--------------------------
    private void RemoveStripItem(string _Name) {
      // Disposes each strip host whose Name matches, ignoring case.
      for (int i=0; i<this.mainForm.toolStrip1.Items.Count; i++) {
        ToolStripControlHost tscThis=(ToolStripControlHost)mainForm.toolStrip1.Items[i];
        if ((tscThis!=null) && (tscThis.Name.ToLower()==_Name.ToLower())) {
          if ((tscThis.Name.StartsWith("#")==false) && (tscThis.Name.StartsWith("!")==false)) {
		    this.mainForm.toolStrip1.Items[i].Dispose();
          }
          tscThis.Dispose();
        }
        tscThis=null;
      }
    }
	
	//--[Subfunction: ToggleActive(string _Name)]-----------------------------
    public void ToggleActive(string _Name) {
      // Flips the form's isActive flag, which CloseWindow reads to decide whether to send PART.
      // Window mode only, since the form is looked up in Windows; an unknown name changes nothing.
      int i=this.GetArrayObjectFromString(_Name.ToLower());
      if ((i>-1) && (i<this.Windows.Count)) {
        FormWindow thisDoc=(FormWindow)this.Windows[i];
        if (thisDoc!=null) {
          // Turning the flag off also empties the channel's user list, sets SyncChannel and clears
          // the stored topic.
          if (thisDoc.isActive==true) {
            thisDoc.isActive=false;

            ChannelControl Channel=this.mainForm.Channel(thisDoc.Name);
            if (Channel!=null) {
              Channel.ClearUsers();
              Channel.SyncChannel=true;
              Channel.Topic="";
            }
          }
          else {
            thisDoc.isActive=true;
          }
        }
      }
    }

	//--[Subfunction: ToggleReconnect(string _Name)]--------------------------
    public void ToggleReconnect(string _Name) {
      // Flips the form's Reconnect flag; a name with no form changes nothing.
      int i=this.GetArrayObjectFromString(_Name.ToLower());
      if ((i>-1) && (i<this.Windows.Count)) {
        FormWindow thisDoc=(FormWindow)this.Windows[i];
        if (thisDoc!=null) {
          if (thisDoc.Reconnect==true) {
            thisDoc.Reconnect=false;
          }
          else {
            thisDoc.Reconnect=true;
          }
        }
      }
    }

	//--[Subfunction: ToggleConnected(string _Name)]--------------------------
    public void ToggleConnected(string _Name) {
      // Flips the form's isConnected flag; a name with no form changes nothing.
      int i=this.GetArrayObjectFromString(_Name.ToLower());
      if ((i>-1) && (i<this.Windows.Count)) {
        FormWindow thisDoc=(FormWindow)this.Windows[i];
        if (thisDoc!=null) {
          if (thisDoc.isConnected==true) {
            thisDoc.isConnected=false;
          }
          else {
            thisDoc.isConnected=true;
          }
        }
      }
    }

	//--[Subfunction: CheckReconnect(string _Name)]--------------------------
    public bool CheckReconnect(string _Name) {
      // Defaults to true when no form has the name, so an unknown window reads as set to
      // reconnect.
      bool Return=true;
      int i=this.GetArrayObjectFromString(_Name.ToLower());
      if ((i>-1) && (i<this.Windows.Count)) {
        FormWindow thisDoc=(FormWindow)this.Windows[i];
        if (thisDoc!=null) {
          Return=thisDoc.Reconnect;
        }
      }
      return Return;
    }

	//--[Subfunction: CheckConnected(string _Name)]--------------------------
    public bool CheckConnected(string _Name) {
      // Defaults to false when no form has the name.
      bool Return=false;
      int i=this.GetArrayObjectFromString(_Name.ToLower());
      if ((i>-1) && (i<this.Windows.Count)) {
        FormWindow thisDoc=(FormWindow)this.Windows[i];
        if (thisDoc!=null) {
          Return=thisDoc.isConnected;
        }
      }
      return Return;
    }

	//--[Subfunction: GetWindowCount()]---------------------------------------
	public int GetWindowCount() {
      // Tab mode returns -1 when the tab control does not exist. CloseTab and CloseWindow compare
      // this count with 1 to decide whether to dispose the main form.
      if (mainForm.UseTabs) {
        if (this.tabControl!=null) {
          return tabControl.TabPages.Count;
        }
        else {
          return -1;
        }
      }
      else
      {
		return this.Windows.Count;
      }
	}

	//--[Subfunction: GetWindowText(int _Num)]--------------------------------
	public string GetWindowText(int _Num) {
      // Returns the page or form title at a position, or null when out of range; page titles
      // include their leading space.
      if (mainForm.UseTabs) {
        if ((_Num>-1) && (_Num<tabControl.TabPages.Count)) {
		  return tabControl.TabPages[_Num].Text;
        }
        else {
          return null;
        }
      }
      else {
        string Return=null;
        if ((_Num>-1) && (_Num<this.Windows.Count)) {
          FormWindow thisDoc=(FormWindow)this.Windows[_Num];
          if (thisDoc!=null) {
            Return=thisDoc.Text;
          }
        }
		return Return;
	  }
	}

	//--[Subfunction: GetWindowText(string _Name)]----------------------------
	public string GetWindowText(string _Name) {
      // Returns the page or form title for a key, or null when no window has it.
      if (mainForm.UseTabs) {
        if (tabControl.TabPages.ContainsKey(_Name)) {
		  return tabControl.TabPages[_Name].Text;
        }
        else {
          return null;
        }
      }
      else{
        string Return=null;
        int i=GetArrayObjectFromString(_Name);
        if (i>-1)
        {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null)
          {
            Return=thisDoc.Text;
          }
        }
		return Return;
	  }
	}

	//--[Subfunction: SetWindowText(string _Name, string _Text, bool _Button)]
	public void SetWindowText(string _Name, string _Text, bool _Button)
	{
      // Tab titles and, when _Button is set, strip labels get a leading space and are cut to
      // NickMaxLength characters; the form title keeps the full text. Example: NickMaxLength 9 and
      // text '#verylongname' give ' #verylong'.
      if (mainForm.UseTabs) {
        if (tabControl.TabPages.ContainsKey(_Name)) {
          if (_Text.Length>(this.mainForm.NickMaxLength-1)) {
		    tabControl.TabPages[_Name].Text=" "+_Text.Substring(0, this.mainForm.NickMaxLength);
          }
          else {
		    tabControl.TabPages[_Name].Text=" "+_Text;
          }
        }
      }
      else {
        int i=GetArrayObjectFromString(_Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
            // TopicChanged passes false, so a 'name - topic' title reaches the form but not its
            // label.
            if (_Button) {
              ToolStripControlHost tscSelected=((ToolStripControlHost)this.mainForm.toolStrip1.Items[_Name]);
              if ((tscSelected!=null) && (tscSelected.Control!=null)) {
                Label lblThisTab=(Label)tscSelected.Control;
                if (lblThisTab!=null) {
                  if (_Text.Length>(this.mainForm.NickMaxLength-1)) {
                    lblThisTab.Text=" "+_Text.Substring(0, this.mainForm.NickMaxLength);
                  }
                  else {
                    lblThisTab.Text=" "+_Text;
                  }
                }
                lblThisTab=null;
              }
              tscSelected=null;
            }
            thisDoc.Text=_Text;
          }
        }
      }
	}

	//--[Subfunction: SetWindowName(string _Name, string _newName)]-----------
	public void SetWindowName(string _Name, string _newName)
	{
      // Moves a window to a new key. Tab mode renames only the page; window mode renames label and
      // host, moves the message list to the new key or starts one from ConfMsgs, and gives the new
      // key an empty history.
      string[] Params;
      if (mainForm.UseTabs) {
        if (tabControl.TabPages.ContainsKey(_Name)) {
		  tabControl.TabPages[_Name].Name=_newName;
        }
      }
      else {
        int i=GetArrayObjectFromString(_Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
            ToolStripControlHost tscSelected=((ToolStripControlHost)this.mainForm.toolStrip1.Items[_Name]);
            if ((tscSelected!=null) && (tscSelected.Control!=null)) {
              Label lblThisTab=(Label)tscSelected.Control;
              if (lblThisTab!=null) {
                lblThisTab.Name=_newName;
                tscSelected.Name=_newName;
              }
              lblThisTab=null;
            }
            tscSelected=null;
		    ArrayList messages;
		    if (this.mainForm.Messages.ContainsKey(_Name)) {
			  messages=(ArrayList)this.mainForm.Messages[_Name];
			  this.mainForm.Messages.Remove(_Name);
		    }
		    else {
			  messages=new ArrayList(this.mainForm.ConfMsgs);
		    }
		    this.mainForm.Messages.Add(_newName, messages);
		    messages=null;
		    if (this.mainForm.History.ContainsKey(_Name)) {
			  this.mainForm.History.Remove(_Name);
			}
            this.mainForm.History.Add(_newName, new ArrayList());

		    // For a server window the new key is mapped in UserNicks to mainForm.UserNick,
		    // whatever the old key held.
		    if ((_Name.StartsWith("#")==false) && (_Name.StartsWith("!")==false)) {
			  if (this.mainForm.UserNicks.ContainsKey(_Name)) {
				this.mainForm.UserNicks.Remove(_Name);
			  }
			  this.mainForm.UserNicks.Add(_newName, this.mainForm.UserNick);
		    }
            else if (_Name.StartsWith("#")) {
			  // Setup Channel
			  Params=_newName.Split(new char[] { '¦' });

			  // For a channel a new ChannelControl is registered under the new key, built from its
			  // two '¦' fields, so the old one's users and topic are not carried over. A new key
			  // without '¦' leaves the old entry and adds none.
			  if (Params.Length>1)
			  {
			    if (this.mainForm.Channels.ContainsKey(_Name))
			    {
			      this.mainForm.Channels.Remove(_Name);
			    }
				ChannelControl Channel=new ChannelControl(this.mainForm, Params[0], Params[1], Params[0]);
				Channel.TopicChanged += new EventHandler(this.TopicChanged);
				this.mainForm.Channels.Add(_newName, Channel);
			  }
			}
			// NewName, set by SetWindowNewName, is cleared; Name changes last, so every lookup
			// above still used the old key.
			thisDoc.NewName="";
			thisDoc.Name=_newName;
          }
        }
      }
	}
	
	//--[Subfunction: SetWindowNewName(string _Name, string _newName)]-----------
	public void SetWindowNewName(string _Name, string _newName)
	{
      // Window mode only: stores a pending name on the form, which SetWindowName clears when the
      // rename is done.
      if (mainForm.UseTabs) {
        return;
      }
      else {
        int i=GetArrayObjectFromString(_Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
   			thisDoc.NewName=_newName;
          }
        }
       }
	}
	
	//--[Subfunction: SetServerInfo(string _Name, string _ServerHost, int _ServerPort)]
	public void SetServerInfo(string _Name, string _ServerHost, int _ServerPort)
	{
      // Window mode only: stores host and port on the form named by the key.
      if (mainForm.UseTabs) {
        return;
      }
      else {
        int i=GetArrayObjectFromString(_Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
		    thisDoc.Server=_ServerHost;
            thisDoc.Port=_ServerPort;
          }
        }
	  }
	}

	//--[Subfunction: GetWindowForeColor(int _Num)]---------------------------
	public Color GetWindowForeColor(int _Num) {
      // Reads a colour by position: the page at that index, or in window mode the strip item at
      // that index, which lines up with Windows. Color.Empty means nothing is there.
      Color Return=Color.Empty;
      if (mainForm.UseTabs) {
        if ((_Num>-1) && (_Num<tabControl.TabPages.Count)) {
          Return=tabControl.TabPages[_Num].ForeColor;
        }
      }
      else if ((_Num>-1) && (_Num<this.mainForm.toolStrip1.Items.Count)) {
        Return=this.mainForm.toolStrip1.Items[_Num].ForeColor;
      }
      return Return;
	}

	//--[Subfunction: GetWindowForeColor(string _Name)]-----------------------
	public Color GetWindowForeColor(string _Name) {
      // Same read by key; Color.Empty when no page or strip item has it.
      Color Return=Color.Empty;
      if (mainForm.UseTabs) {
        if (tabControl.TabPages.ContainsKey(_Name)) {
          Return=tabControl.TabPages[_Name].ForeColor;
        }
      }
      else if (this.mainForm.toolStrip1.Items.ContainsKey(_Name)) {
        Return=this.mainForm.toolStrip1.Items[_Name].ForeColor;
      }
      return Return;
	}

	//--[Subfunction: SetWindowForeColor(Color _Color, int _Num)]-------------
	public void SetWindowForeColor(Color _Color, int _Num) {
      // Sets a colour by position on the page or strip item; out-of-range positions do nothing.
      // ChangeFocus later restores colour 23 when the window is selected.
      if (mainForm.UseTabs) {
        if ((_Num>-1) && (_Num<tabControl.TabPages.Count)) {
          tabControl.TabPages[_Num].ForeColor=_Color;
        }
      }
      else if ((_Num>-1) && (_Num<this.mainForm.toolStrip1.Items.Count)) {
        this.mainForm.toolStrip1.Items[_Num].ForeColor=_Color;
      }
	}

	//--[Subfunction: SetWindowForeColor(Color _Color, string _Name)]---------
	public void SetWindowForeColor(Color _Color, string _Name) {
      // Same by key; unknown keys do nothing.
      if (mainForm.UseTabs) {
        if (tabControl.TabPages.ContainsKey(_Name)) {
          tabControl.TabPages[_Name].ForeColor=_Color;
        }
      }
      else if (this.mainForm.toolStrip1.Items.ContainsKey(_Name)) {
        this.mainForm.toolStrip1.Items[_Name].ForeColor=_Color;
      }
	}

	//--[Subfunction: AttachDetachWindow(string _Name)]----------------
	public void AttachDetachWindow(string _Name)
	{
	  // Window mode only. A docked form becomes top-level with a taskbar entry; a top-level form
	  // goes back under the main form without one.
	  if (mainForm.UseTabs) {
        return;
	  }
	  int i=GetArrayObjectFromString(_Name);
      if (i>-1) {
        FormWindow thisDoc=(FormWindow)this.Windows[i];
        if (thisDoc!=null) {
          // MdiParent null means the form is already top-level, so this branch docks it again.
          if (thisDoc.MdiParent==null) {
            thisDoc.ShowInTaskbar=false;
            thisDoc.MdiParent=this.mainForm;
          }
          else {
            // Before detaching, the form is shown and restored, because Form_Resize hides
            // minimized MDI children and a hidden top-level form would vanish.
            if (thisDoc.Visible==false) {
              thisDoc.Visible=true;
            }
            if (thisDoc.WindowState==FormWindowState.Minimized) {
              thisDoc.WindowState=FormWindowState.Normal;
            }
            thisDoc.ShowInTaskbar=true;
            thisDoc.MdiParent=null;
          }
        }
      }
	}

    //--[Subfunction: ConvertTopic()]------------------------------------
    public void ConvertTopic(bool _ShowTopic) {
      // Moves channel and query topics between title and topic box when ShowTopic changes. On: the
      // title part after the first ' - ' goes into the now visible box and the title keeps the
      // part before. Example: '#chan - hi there' gives title '#chan' and topic 'hi there'.
      FormWindow thisDoc;
      TextBox txtThis;
      int i=-1;
      if (_ShowTopic==true) {
        for (int iWindow=0; iWindow<Windows.Count; iWindow++) {
          thisDoc=(FormWindow)this.Windows[iWindow];
          if (thisDoc!=null) {
            if ((thisDoc.Name.StartsWith("#")) || (thisDoc.Name.StartsWith("!"))) {
              i=thisDoc.Text.IndexOf(" - ");
              if (thisDoc.Controls.Count>2) {
                txtThis=(TextBox)thisDoc.Controls[2];
                if (txtThis!=null) {
                  if (i>-1) {
                    txtThis.Text=thisDoc.Text.Substring(i+3);
                  }
                  txtThis.Visible=true;
                }
                txtThis=null;
              }
              if (i>-1) {
                thisDoc.Text=thisDoc.Text.Substring(0, i);
              }
            }
          }
          i=-1;
          thisDoc=null;
        }
      }
      else {
        // Off: the box is hidden, ' - '+its text is appended to the title and the box cleared; an
        // empty topic still appends ' - '. Example: title '#chan' with topic 'hi' becomes '#chan -
        // hi'.
        for (int iWindow=0; iWindow<Windows.Count; iWindow++) {
          thisDoc=(FormWindow)this.Windows[iWindow];
          if (thisDoc!=null) {
            if ((thisDoc.Name.StartsWith("#")) || (thisDoc.Name.StartsWith("!"))) {
              if (thisDoc.Controls.Count>2) {
                txtThis=(TextBox)thisDoc.Controls[2];
                if (txtThis!=null) {
                  txtThis.Visible=false;
                  thisDoc.Text+=" - "+txtThis.Text;
                  txtThis.Text="";
                }
                txtThis=null;
              }
            }
          }
          thisDoc=null;
        }
      }
    }
    
    //--[Subfunction: FlashWindow(string _Name)]------------------------
	public void FlashWindow(string _Name) {
      int Index=GetArrayObjectFromString(_Name);
      if (Index>-1) {
        FormWindow thisDoc=(FormWindow)this.Windows[Index];
      }
	}

	//--[Function: TabControl_DrawItem(object _Sender, DrawItemEventArgs _e)]
	private void TabControl_DrawItem(object _Sender, DrawItemEventArgs _e)
	{
      // Paints the title of every page on each DrawItem, not just the item being drawn, each in
      // its page's Font and ForeColor inside GetTabRect.
      for (int i=0; i<this.tabControl.TabCount; i++)
      {
     	_e.Graphics.DrawString(tabControl.TabPages[i].Text, tabControl.TabPages[i].Font, new SolidBrush(tabControl.TabPages[i].ForeColor), tabControl.GetTabRect(i), StringFormat.GenericDefault);
      }
	}

    //--[Function: TextBox_Pressed(object Sender, KeyPressEventArgs e)]------
	private void TextBox_Pressed(object Sender, KeyPressEventArgs e)
	{
	  // AcceptsTab keeps the Tab key in the input box; marking the KeyPress handled stops the tab
	  // character being typed. KeyDown, handled by mainForm.Input_Changed, has already seen the
	  // key by then.
	  if (e.KeyChar=='\t')
	  {
	    e.Handled=true;
	  }
	}

    //--[Function: TopicChanged(object Sender, EventArgs e)]------------------
	private void TopicChanged(object Sender, EventArgs e)
	{
	  // Raised by a ChannelControl subscribed in AddWindow or SetWindowName; its window key is
	  // Name+'¦'+Server.
	  ChannelControl Channel=(ChannelControl)Sender;
	  if (Channel!=null)
	  {
	    // Window mode with ShowTopic off writes 'NiceName - Topic' into the form title only, which
	    // ConvertTopic and ChangeInterface later split at the first ' - '; otherwise the topic box
	    // gets the text and its Modified flag is reset to false.
	    if ((mainForm.UseTabs==false) && (this.mainForm.ShowTopic==false)) {
          SetWindowText(Channel.Name+"¦"+Channel.Server, Channel.NiceName+" - "+Channel.Topic, false);
        }
        else {
          TextBox txtTopic=GetTopicTextBox(Channel.Name+"¦"+Channel.Server);
          if (txtTopic!=null) {
            txtTopic.Text=Channel.Topic;
            txtTopic.Modified=false;
          }
          txtTopic=null;
        }
	  }
	}

    //--------------------------------------------------------------------------
    // Section: Simple Window Functions
    //--------------------------------------------------------------------------

    //--[Subfunction: GetSelectedWindow()]------------------------------------
    public string GetSelectedWindow() {
      // Tab mode returns the selected page's key, or null when reading it throws, as when nothing
      // is selected or the tab control is gone.
      if (mainForm.UseTabs) {
		try {
          return tabControl.SelectedTab.Name;
	    } catch {
          return null;
        }
	  }
	  else {
        // Window mode returns ActiveWindow, first set to the first form's key when still null and
        // a form exists.
        if ((ActiveWindow==null) && (Windows.Count>0)) {
          FormWindow thisDoc=(FormWindow)this.Windows[0];
          if (thisDoc!=null) {
            ActiveWindow=thisDoc.Name;
          }
        }
        return ActiveWindow;
      }
    }

    //--[Subfunction: SetSelectedWindow(string _Name)]-------------------------
    public void SetSelectedWindow(string _Name) {
      // Tab mode sets SelectedTab, which fires SelectedIndexChanged and ChangeFocus. Window mode
      // restores a minimized form, shows a hidden one, activates it, which raises Activated and
      // ChangeFocus, and records it as ActiveWindow. Unknown names do nothing.
      if (mainForm.UseTabs) {
        if (tabControl.TabPages.ContainsKey(_Name)) {
          tabControl.SelectedTab=tabControl.TabPages[_Name];
        }
      } else {
        int i=GetArrayObjectFromString(_Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
            if (thisDoc.WindowState==FormWindowState.Minimized) {
              thisDoc.WindowState=FormWindowState.Normal;
            }
            if (thisDoc.Visible==false)
            {
              thisDoc.Visible=true;
            }
            thisDoc.Activate();
            ActiveWindow=thisDoc.Name;
          }
        }
      }
    }

    //--[Function: SetSelectedWindow(int _Num)]---------------------------
    public void SetSelectedWindow(int _Num) {
      // Same as selection by key, by position in the pages or in Windows; out-of-range positions
      // do nothing.
      if (mainForm.UseTabs) {
        if ((_Num>-1) && (_Num<tabControl.TabPages.Count)) {
          tabControl.SelectedTab=tabControl.TabPages[_Num];
        }
      } else {
        if ((_Num>-1) && (_Num<Windows.Count)) {
		  FormWindow thisDoc=(FormWindow)this.Windows[_Num];
          if (thisDoc!=null) {
            if (thisDoc.Visible==false)
            {
              thisDoc.Visible=true;
            }
            if (thisDoc.WindowState==FormWindowState.Minimized)
            {
              thisDoc.WindowState=FormWindowState.Normal;
            }
            thisDoc.Activate();
            ActiveWindow=thisDoc.Name;
          }
        }
      }
	}

    //--[Function: GetInputTextBox(string _Name)]------------------------
	public TextBox GetInputTextBox(string _Name) {
      // The input box is control 1 of the page or form, per AddWindow's order; null when the
      // window or control is missing.
      if (mainForm.UseTabs) {
        if ((tabControl.TabPages.ContainsKey(_Name)) && (tabControl.TabPages[_Name].Controls.Count>1)) {
		  return (System.Windows.Forms.TextBox)tabControl.TabPages[_Name].Controls[1];
        }
        else {
          return null;
        }
      }
      else {
        int i=GetArrayObjectFromString(_Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if ((thisDoc!=null) && (thisDoc.Controls.Count>1)) {
            return (System.Windows.Forms.TextBox)thisDoc.Controls[1];
          }
          else {
            return null;
          }
        }
      }
      return null;
    }

    //--[Function: GetTopicTextBox(string _Name)]------------------------
	public TextBox GetTopicTextBox(string _Name) {
      // The topic box is control 2; server windows have only two controls, so they give null.
      if (mainForm.UseTabs) {
        if (tabControl.TabPages.ContainsKey(_Name)) {
          if (tabControl.TabPages[_Name].Controls.Count>2) {
		    return (System.Windows.Forms.TextBox)tabControl.TabPages[_Name].Controls[2];
          }
          else {
            return null;
          }
        }
        else {
          return null;
        }
      }
      else {
        int i=GetArrayObjectFromString(_Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
            if (thisDoc.Controls.Count>2) {
              return (System.Windows.Forms.TextBox)thisDoc.Controls[2];
            }
            else {
              return null;
            }
          }
          else {
            return null;
          }
        }
      }
      return null;
    }

    //--[Function: GetRichTextBox(string _Name)]--------------------------
	public RichTextBox GetRichTextBox(string _Name) {
      // The message box is the first control in Panel1 of the split container at control 0.
      if (mainForm.UseTabs) {
        if (tabControl.TabPages.ContainsKey(_Name)) {
          if (tabControl.TabPages[_Name].Controls.Count>0) {
            SplitContainer spCont=(SplitContainer)tabControl.TabPages[_Name].Controls[0];
            if (spCont.Panel1.Controls.Count>0) {
    		  return (System.Windows.Forms.RichTextBox)spCont.Panel1.Controls[0];
            }
            else{
              return null;
            }
          }
          else {
            return null;
          }
        }
        else {
          return null;
        }
      }
      else {
        int i=GetArrayObjectFromString(_Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if ((thisDoc!=null) && (thisDoc.Controls.Count>0)) {
            SplitContainer spCont=(SplitContainer)thisDoc.Controls[0];
            if (spCont.Panel1.Controls.Count>0) {
              return (System.Windows.Forms.RichTextBox)spCont.Panel1.Controls[0];
            }
            else{
              return null;
            }
          }
          else {
            return null;
          }
        }
      }
      return null;
    }

    //--[Function: GetListBox(string _Name)]-------------------------
	public ListBox GetListBox(string _Name) {
      // The user list is the first control in Panel2; server and query windows have none, so they
      // give null.
      if (mainForm.UseTabs) {
        if (tabControl.TabPages.ContainsKey(_Name)) {
          if (tabControl.TabPages[_Name].Controls.Count>0) {
            SplitContainer spCont=(SplitContainer)tabControl.TabPages[_Name].Controls[0];
            if (spCont.Panel2.Controls.Count>0) {
    		  return (System.Windows.Forms.ListBox)spCont.Panel2.Controls[0];
            }
            else{
              return null;
            }
          }
          else {
            return null;
          }
        }
        else {
          return null;
        }
      }
      else {
        int i=GetArrayObjectFromString(_Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if ((thisDoc!=null) && (thisDoc.Controls.Count>0)) {
            SplitContainer spCont=(SplitContainer)thisDoc.Controls[0];
            if (spCont.Panel2.Controls.Count>0) {
              return (System.Windows.Forms.ListBox)spCont.Panel2.Controls[0];
            }
            else{
              return null;
            }
          }
          else {
            return null;
          }
        }
      }
      return null;
    }

    //--[Function: GetSplitContains(string _Name)]-------------------------
	public SplitContainer GetSplitContainer(string _Name) {
      // The split container is control 0 of the page or form.
      if (mainForm.UseTabs) {
        if ((tabControl.TabPages.ContainsKey(_Name)) && (tabControl.TabPages[_Name].Controls.Count>0)) {
            return (System.Windows.Forms.SplitContainer)tabControl.TabPages[_Name].Controls[0];
        }
        else {
          return null;
        }
      }
      else {
        int i=GetArrayObjectFromString(_Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if ((thisDoc!=null) && (thisDoc.Controls.Count>0)) {
            return (System.Windows.Forms.SplitContainer)thisDoc.Controls[0];
          }
          else {
            return null;
          }
        }
      }
      return null;
    }

    //--[Function: CheckWindow(string _Name)]-------------------------
	public bool CheckWindow(string _Name) {
      // True when a page or form has the key; pages are matched by TabPages.ContainsKey and forms
      // without regard to case.
      if (mainForm.UseTabs) {
        if (tabControl.TabPages.ContainsKey(_Name)) {
          return true;
        }
      }
      else {
        if (GetArrayObjectFromString(_Name)>-1) {
          return true;
        }
      }
      return false;
    }
    
    //--[Function: WindowRefresh()]------------------------------------------
    public void WindowRefresh() {
      // Repaints the tab control so owner-drawn titles show new colours; nothing happens in window
      // mode.
      if (mainForm.UseTabs) {
		tabControl.Refresh();
      }
    }

	//--[Subfunction: GetWindowFromInt(int _Num)]--------------------------------
	public string GetWindowFromInt(int _Num) {
      // Returns the key of the page or form at a position, or null when out of range; CloseWindow
      // walks it to find the windows of a server.
      if (mainForm.UseTabs) {
        if ((_Num>-1) && (_Num<tabControl.TabPages.Count)) {
          return tabControl.TabPages[_Num].Name;
        }
        else {
          return null;
        }
      }
      else {
        if ((_Num>-1) && (_Num<Windows.Count)) {
          FormWindow thisDoc=(FormWindow)this.Windows[_Num];
          return thisDoc.Name;
        }
      }
      return null;
    }


    //--[Function: RefreshChannelMenu(string _Name, int _Type, string _Variabel)]----
    public void RefreshChannelMenu(string _Name, int _Type, string _Variabel) {
      // Replaces the message box's context menu with one for the window and what is under the
      // pointer. _Type 0 gives the channel menu, 1 a menu for a channel name in _Variabel, 2 a
      // user menu for a nick in _Variabel; queries and server windows get fixed menus whatever
      // _Type is.
      if (CheckWindow(_Name)) {
        RichTextBox rtbSelected=GetRichTextBox(_Name);
        if (rtbSelected!=null) {
          // Param holds the key's target and server; the link and query items read Param[1] as the
          // server.
          string[] Param=_Name.Split(new char[] { '¦' });
          ContextMenu MainMenu=new ContextMenu();

          // Messages_MouseMove calls this as the pointer moves, so a new menu is built on each
          // call.
          if (_Name.StartsWith("#")) {
            if (_Type==0) {
              // Items capture channel, so commands go to channel.Server naming channel.Name. With
              // no ChannelControl under the key, the empty menu created above is assigned.
              ChannelControl channel=this.mainForm.Channel(_Name);
              if (channel!=null) {
                MenuItem mnuChannelInfo1=new MenuItem();
                mnuChannelInfo1.Name="MessageMenuInfo1";
                mnuChannelInfo1.Text="Modes";
                mnuChannelInfo1.Click += new EventHandler(delegate (object sender, EventArgs e) 
                  { 
                    mainForm.serverControl.SendRaw("MODE "+channel.Name, channel.Server);
                  }
                );
                MenuItem mnuChannelInfo2=new MenuItem();
                mnuChannelInfo2.Name="MessageMenuInfo2";
                mnuChannelInfo2.Text="-";
                MenuItem mnuChannelInfo3=new MenuItem();
                mnuChannelInfo3.Name="MessageMenuInfo3";
                mnuChannelInfo3.Text="Topic";
                mnuChannelInfo3.Click += new EventHandler(delegate (object sender, EventArgs e) 
                  { 
                    mainForm.serverControl.SendRaw("TOPIC "+channel.Name, channel.Server);
                  }
                );
                MenuItem mnuChannelInfo4=new MenuItem();
                mnuChannelInfo4.Name="MessageMenuInfo4";
                mnuChannelInfo4.Text="-";
                MenuItem mnuChannelInfo5=new MenuItem();
                mnuChannelInfo5.Name="MessageMenuInfo5";
                mnuChannelInfo5.Text="Who";
                mnuChannelInfo5.Click += new EventHandler(delegate (object sender, EventArgs e) 
                  { 
                    mainForm.serverControl.SendRaw("WHO "+channel.Name, channel.Server);
                  }
                );
                MenuItem mnuChannelInfo6=new MenuItem();
                mnuChannelInfo6.Name="MessageMenuInfo6";
                mnuChannelInfo6.Text="Names";
                mnuChannelInfo6.Click += new EventHandler(delegate (object sender, EventArgs e) 
                  { 
                    mainForm.serverControl.SendRaw("NAMES "+channel.Name, channel.Server);
                  }
                );
                MenuItem mnuChannelInfo=new MenuItem();
                mnuChannelInfo.Name="MessageMenuItem1";
                mnuChannelInfo.Text="Info";
                mnuChannelInfo.MenuItems.AddRange(new MenuItem[] { 
                  mnuChannelInfo1, 
                  mnuChannelInfo2, 
                  mnuChannelInfo3, 
                  mnuChannelInfo4, 
                  mnuChannelInfo5, 
                  mnuChannelInfo6 
                });

                MenuItem mnuChannelMenuSep1=new MenuItem();
                mnuChannelMenuSep1.Name="MessageMenuItem2";
                mnuChannelMenuSep1.Text="-";
                // Mode items are checked from the channel's current flags, carry the mode letter
                // in Tag and the key in Name; ChannelMenu_Click turns a click into MODE with + or
                // -.
                MenuItem mnuChannelMode1=new MenuItem();
                mnuChannelMode1.Name=channel.Name+"¦"+channel.Server;
                mnuChannelMode1.Text="Moderated";
                mnuChannelMode1.Checked=channel.IsModerated;
                mnuChannelMode1.Tag="m";
                mnuChannelMode1.Click += new EventHandler(this.ChannelMenu_Click);
                MenuItem mnuChannelModeSep2=new MenuItem();
                mnuChannelModeSep2.Name="MessageMenuMod2¦"+channel.Name;
                mnuChannelModeSep2.Text="-";
                MenuItem mnuChannelMode2=new MenuItem();
                mnuChannelMode2.Name=channel.Name+"¦"+channel.Server;
                mnuChannelMode2.Text="Invite Only";
                mnuChannelMode2.Checked=channel.IsInviteOnly;
                mnuChannelMode2.Tag="i";
                mnuChannelMode2.Click += new EventHandler(this.ChannelMenu_Click);
                MenuItem mnuChannelModeSep3=new MenuItem();
                mnuChannelModeSep3.Name="MessageMenuMod4";
                mnuChannelModeSep3.Text="-";
                MenuItem mnuChannelMode3=new MenuItem();
                mnuChannelMode3.Name=channel.Name+"¦"+channel.Server;
                mnuChannelMode3.Text="Private";
                mnuChannelMode3.Checked=channel.IsPrivate;
                mnuChannelMode3.Tag="p";
                mnuChannelMode3.Click += new EventHandler(this.ChannelMenu_Click);
                MenuItem mnuChannelModeSep4=new MenuItem();
                mnuChannelModeSep4.Name="MessageMenuMod6";
                mnuChannelModeSep4.Text="-";
                MenuItem mnuChannelMode4=new MenuItem();
                mnuChannelMode4.Name=channel.Name+"¦"+channel.Server;
                mnuChannelMode4.Text="Secret";
                mnuChannelMode4.Checked=channel.IsSecret;
                mnuChannelMode4.Tag="s";
                mnuChannelMode4.Click += new EventHandler(this.ChannelMenu_Click);
                MenuItem mnuChannelModeSep5=new MenuItem();
                mnuChannelModeSep5.Name="MessageMenuMod8";
                mnuChannelModeSep5.Text="-";
                MenuItem mnuChannelMode5=new MenuItem();
                mnuChannelMode5.Name=channel.Name+"¦"+channel.Server;
                mnuChannelMode5.Text="Only ops set Topic";
                mnuChannelMode5.Checked=channel.OnlyOpsSetTopic;
                mnuChannelMode5.Tag="t";
                mnuChannelMode5.Click += new EventHandler(this.ChannelMenu_Click);
                MenuItem mnuChannelMode=new MenuItem();
                mnuChannelMode.Name="Moderate";
                mnuChannelMode.Text="Moderate";
                mnuChannelMode.MenuItems.AddRange(new MenuItem[] { 
                  mnuChannelMode1, 
                  mnuChannelModeSep2, 
                  mnuChannelMode2, 
                  mnuChannelModeSep3, 
                  mnuChannelMode3, 
                  mnuChannelModeSep4, 
                  mnuChannelMode4, 
                  mnuChannelModeSep5, 
                  mnuChannelMode5 
                });

                MenuItem mnuChannelMenuSep2=new MenuItem();
                mnuChannelMenuSep2.Name="MessageMenuItem4";
                mnuChannelMenuSep2.Text="-";
                MenuItem mnuChannelClear1=new MenuItem();
                mnuChannelClear1.Name=channel.Name+"¦"+channel.Server;
                mnuChannelClear1.Text="Clear";
                // Clear passes '/clear' through mainForm.ParseOutput for this channel's key.
                mnuChannelClear1.Click += new EventHandler(delegate (object sender, EventArgs e) 
                  { 
                    mainForm.ParseOutput("/clear", channel.Name+"¦"+channel.Server);
                  }
                );
  
                MenuItem mnuChannelMenuSep3=new MenuItem();
                mnuChannelMenuSep3.Name="MessageMenuItem6";
                mnuChannelMenuSep3.Text="-";
                MenuItem mnuChannelClose=new MenuItem();
                mnuChannelClose.Name=channel.Name+"¦"+channel.Server;
                mnuChannelClose.Text="Close";
                mnuChannelClose.Click += new EventHandler(this.MessagesMenu_CloseWindow);
                mnuChannelClose.Shortcut=Shortcut.AltF4;
  
                MainMenu=new ContextMenu();
                MainMenu.MenuItems.AddRange(new MenuItem[] { 
                  mnuChannelInfo,
                  mnuChannelMenuSep1,
                  mnuChannelMode,
                  mnuChannelMenuSep2,
                  mnuChannelClear1,
                  mnuChannelMenuSep3,
                  mnuChannelClose
                  });
              }
            }
            else if (_Type==1) {
              // _Variabel is the channel word under the pointer; each item sends JOIN, NAMES,
              // TOPIC or MODE for it to this window's server.
              MenuItem mnuLink1=new MenuItem();
              mnuLink1.Name="MessageLink1";
              mnuLink1.Text="Join "+_Variabel;
              mnuLink1.Click += new EventHandler(delegate (object sender, EventArgs e) 
                { 
                  mainForm.serverControl.SendRaw("JOIN "+_Variabel, Param[1]);
                }
              );
              MenuItem mnuLink2=new MenuItem();
              mnuLink2.Name="MessageLink2";
              mnuLink2.Text="Show Users";
              mnuLink2.Click += new EventHandler(delegate (object sender, EventArgs e) 
                { 
                  mainForm.serverControl.SendRaw("NAMES "+_Variabel, Param[1]);
                }
              );
              MenuItem mnuLink3=new MenuItem();
              mnuLink3.Name="MessageLink3";
              mnuLink3.Text="Show Topic";
              mnuLink3.Click += new EventHandler(delegate (object sender, EventArgs e) 
                { 
                  mainForm.serverControl.SendRaw("TOPIC "+_Variabel, Param[1]);
                }
              );
              MenuItem mnuLink4=new MenuItem();
              mnuLink4.Name="MessageLink4";
              mnuLink4.Text="Show Mode";
              mnuLink4.Click += new EventHandler(delegate (object sender, EventArgs e) 
                { 
                  mainForm.serverControl.SendRaw("MODE "+_Variabel, Param[1]);
                }
              );
  
              MainMenu=new ContextMenu();
              MainMenu.MenuItems.AddRange(new MenuItem[] { 
                mnuLink1, 
                mnuLink2, 
                mnuLink3, 
                mnuLink4 
                }); 
            }
            else if (_Type==2) {
              // Each item's Name is the nick, read back by Messages_OpenUserTab and
              // Messages_UserMenuClick; the Tags name the commands as in the list-box menu
              // AddWindow builds.
              MenuItem UserListTab=new MenuItem();
              UserListTab.Name=_Variabel;
              UserListTab.Text="Open Tab";
              UserListTab.Click += new EventHandler(this.Messages_OpenUserTab);
      
              MenuItem UserListInfo1=new MenuItem();
              UserListInfo1.Name=_Variabel;
              UserListInfo1.Text="Whois";
              UserListInfo1.Tag="whois";
              UserListInfo1.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListInfo2=new MenuItem();
              UserListInfo2.Name=_Variabel;
              UserListInfo2.Text="Who";
              UserListInfo2.Tag="who";
              UserListInfo2.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListInfo3=new MenuItem();
              UserListInfo3.Name=_Variabel;
              UserListInfo3.Text="Whowas";
              UserListInfo3.Tag="whowas";
              UserListInfo3.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserInfoItem=new MenuItem();
              UserInfoItem.Name=_Variabel;
              UserInfoItem.Text="Info";
              UserInfoItem.MenuItems.AddRange(new MenuItem[] { UserListInfo1, UserListInfo2, UserListInfo3 });
      
              MenuItem UserListOperator1=new MenuItem();
              UserListOperator1.Name=_Variabel;
              UserListOperator1.Text="Kill";
              UserListOperator1.Tag="kill";
              UserListOperator1.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListOperatorSep1=new MenuItem();
              UserListOperatorSep1.Name=_Variabel;
              UserListOperatorSep1.Text="-";
      
              MenuItem UserListOperator2=new MenuItem();
              UserListOperator2.Name=_Variabel;
              UserListOperator2.Text="Kick";
              UserListOperator2.Tag="kick";
              UserListOperator2.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListOperator3=new MenuItem();
              UserListOperator3.Name=_Variabel;
              UserListOperator3.Text="Ban";
              UserListOperator3.Tag="ban";
              UserListOperator3.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListOperator4=new MenuItem();
              UserListOperator4.Name=_Variabel;
              UserListOperator4.Text="Kick/Ban";
              UserListOperator4.Tag="kickban";
              UserListOperator4.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListOperatorSep2=new MenuItem();
              UserListOperatorSep2.Name=_Variabel;
              UserListOperatorSep2.Text="-";
      
              MenuItem UserListOperator5=new MenuItem();
              UserListOperator5.Name=_Variabel;
              UserListOperator5.Text="Give Op";
              UserListOperator5.Tag="op";
              UserListOperator5.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListOperator6=new MenuItem();
              UserListOperator6.Name=_Variabel;
              UserListOperator6.Text="Take Op";
              UserListOperator6.Tag="deop";
              UserListOperator6.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListOperatorSep3=new MenuItem();
              UserListOperatorSep3.Name=_Variabel;
              UserListOperatorSep3.Text="-";
      
              MenuItem UserListOperator7=new MenuItem();
              UserListOperator7.Name=_Variabel;
              UserListOperator7.Text="Give Voice";
              UserListOperator7.Tag="voice";
              UserListOperator7.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListOperator8=new MenuItem();
              UserListOperator8.Name=_Variabel;
              UserListOperator8.Text="Take Voice";
              UserListOperator8.Tag="devoice";
              UserListOperator8.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserOperatorItem=new MenuItem();
              UserOperatorItem.Name=_Variabel;
              UserOperatorItem.Text="Operate";
              UserOperatorItem.MenuItems.AddRange(new MenuItem[] { 
                UserListOperator1, 
                UserListOperatorSep1, 
                UserListOperator2, 
                UserListOperator3, 
                UserListOperator4, 
                UserListOperatorSep2, 
                UserListOperator5, 
                UserListOperator6, 
                UserListOperatorSep3, 
                UserListOperator7, 
                UserListOperator8
              });
      
              MenuItem UserListCTCP1=new MenuItem();
              UserListCTCP1.Name=_Variabel;
              UserListCTCP1.Text="Version";
              UserListCTCP1.Tag="version";
              UserListCTCP1.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListCTCP2=new MenuItem();
              UserListCTCP2.Name=_Variabel;
              UserListCTCP2.Text="Ping";
              UserListCTCP2.Tag="ping";
              UserListCTCP2.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserListCTCP3=new MenuItem();
              UserListCTCP3.Name=_Variabel;
              UserListCTCP3.Text="Time";
              UserListCTCP3.Tag="time";
              UserListCTCP3.Click += new EventHandler(this.Messages_UserMenuClick);
      
              MenuItem UserCTCPItem=new MenuItem();
              UserCTCPItem.Name=_Variabel;
              UserCTCPItem.Text="CTCP";
              UserCTCPItem.MenuItems.AddRange(new MenuItem[] { UserListCTCP1, UserListCTCP2, UserListCTCP3 });
      
              MenuItem UserListDCC=new MenuItem();
              UserListDCC.Name=_Variabel;
              UserListDCC.Text="DCC";
      
              MenuItem UserListSlap=new MenuItem();
              UserListSlap.Name=_Variabel;
              UserListSlap.Text="SLAP!";
              UserListSlap.Tag="slap";
              UserListSlap.Click += new EventHandler(this.Messages_UserMenuClick);

              MainMenu=new ContextMenu();
              MainMenu.MenuItems.AddRange(new MenuItem[]
                {
                  UserListTab, 
                  UserInfoItem,
                  UserOperatorItem, 
                  UserCTCPItem,
                  UserListDCC,
                  UserListSlap
                });
            }
          }
          else if (_Name.StartsWith("!")) {
            // For a query, Param[0] is '!nick'; Substring(1) removes the '!' for the WHOIS, WHO
            // and WHOWAS requests sent to Param[1].
            MenuItem UserInfoItem=new MenuItem();
            UserInfoItem.Name="MessageMenuInfo1";
            UserInfoItem.Text="Whois";
            UserInfoItem.Click += new EventHandler(delegate (object sender, EventArgs e) 
              { 
                mainForm.serverControl.SendRaw("WHOIS "+Param[0].Substring(1), Param[1]);
              }
            );
            MenuItem UserInfoItem2=new MenuItem();
            UserInfoItem2.Name="MessageMenuInfo2";
            UserInfoItem2.Text="Who";
            UserInfoItem2.Click += new EventHandler(delegate (object sender, EventArgs e) 
              { 
                mainForm.serverControl.SendRaw("WHO "+Param[0].Substring(1), Param[1]);
              }
            );
            MenuItem UserInfoItem3=new MenuItem();
            UserInfoItem3.Name="MessageMenuInfo3";
            UserInfoItem3.Text="Whowas";
            UserInfoItem3.Click += new EventHandler(delegate (object sender, EventArgs e) 
              { 
                mainForm.serverControl.SendRaw("WHOWAS "+Param[0].Substring(1), Param[1]);
              }
            );

            MenuItem UserInfo=new MenuItem();
            UserInfo.Name="MessageMenuItem1";
            UserInfo.Text="Info";
            UserInfo.MenuItems.AddRange(new MenuItem[] { UserInfoItem, UserInfoItem2, UserInfoItem3 });

            MenuItem MenuSep1=new MenuItem();
            MenuSep1.Name="MessageMenuItem2";
            MenuSep1.Text="-";

            MenuItem ClearItem=new MenuItem();
            ClearItem.Name=Param[0]+"¦"+Param[1];
            ClearItem.Text="Clear";
            ClearItem.Click += new EventHandler(delegate (object sender, EventArgs e) 
              { 
                mainForm.ParseOutput("/clear", Param[0]+"¦"+Param[1]);
              }
            );

            MenuItem MenuSep5=new MenuItem();
            MenuSep5.Name="MessageMenuItem4";
            MenuSep5.Text="-";
              
            MenuItem CloseItem=new MenuItem();
            CloseItem.Name=Param[0]+"¦"+Param[1];
            CloseItem.Text="Close";
            CloseItem.Click += new EventHandler(this.MessagesMenu_CloseWindow);
            CloseItem.Shortcut=Shortcut.AltF4;

            MainMenu=new ContextMenu();
            MainMenu.MenuItems.AddRange(new MenuItem[] { UserInfo, MenuSep1, ClearItem, MenuSep5, CloseItem });
          }
          else {
            // Server windows: item Names hold the server key, which MenuServer_Ping,
            // MenuServer_Disconnect and MessagesMenu_CloseWindow read.
            MenuItem StatusPing=new MenuItem();
            StatusPing.Name=_Name;
            StatusPing.Text="Ping";
            StatusPing.Click += new EventHandler(this.MenuServer_Ping);

            MenuItem MessageSep1=new MenuItem();
            MessageSep1.Name="MessageMenuItem2";
            MessageSep1.Text="-";

            MenuItem StatusDisconnect=new MenuItem();
            StatusDisconnect.Name=_Name;
            StatusDisconnect.Text="Disconnect";
            StatusDisconnect.Click += new EventHandler(this.MenuServer_Disconnect);

            MenuItem MessageSep4=new MenuItem();
            MessageSep4.Name="MessageMenuItem4";
            MessageSep4.Text="-";

            MenuItem StatusClear=new MenuItem();
            StatusClear.Name=_Name;
            StatusClear.Text="Clear";
            StatusClear.Click += new EventHandler(delegate (object sender, EventArgs e) 
              { 
                mainForm.ParseOutput("/clear", _Name);
              }
            );

            MenuItem MessageSep6=new MenuItem();
            MessageSep6.Name="MessageMenuItem6";
            MessageSep6.Text="-";

            MenuItem StatusClose=new MenuItem();
            StatusClose.Name=_Name;
            StatusClose.Text="Close";
            StatusClose.Click += new EventHandler(this.MessagesMenu_CloseWindow);
            StatusClose.Shortcut=Shortcut.AltF4;
  
            MainMenu=new ContextMenu();
            MainMenu.MenuItems.AddRange(new MenuItem[] {
              StatusPing,
              MessageSep1,
              StatusDisconnect,
              MessageSep4,
              StatusClear,
              MessageSep6,
              StatusClose
            });
          }
          
          // The new menu replaces whatever menu the message box had before.
          rtbSelected.ContextMenu=MainMenu;
        }      

        rtbSelected=null;
      }
    }

    //--[Function: IsActive(int pointer)]-------------------------------------
    public bool IsActive(int pointer) {
      // Reads isActive for the form at a Windows index; negative indexes give false.
      bool Return=false;
      if (pointer>-1) {
        FormWindow thisDoc=(FormWindow)this.Windows[pointer];
        if (thisDoc!=null) {
          Return=thisDoc.isActive;
        }
      }
      return Return;
    }

    //--[Function: IsActive(string _Name)]-----------------------------------
    public bool IsActive(string _Name) {
      // Reads isActive for the form with the key; false when no form has it.
      bool Return=false;
      int pointer=GetArrayObjectFromString(_Name);
      if (pointer>-1) {
        FormWindow thisDoc=(FormWindow)this.Windows[pointer];
        if (thisDoc!=null) {
          Return=thisDoc.isActive;
        }
      }
      return Return;
    }

    //--[Function: TextBox_GotFocus(object Sender, EventArgs e)]---------------
    private void TextBox_GotFocus(object Sender, EventArgs e)
    {
      // Any input box gaining focus resets mainForm.HistPointer to -1 and FirstMsg to empty.
      TextBox thisTextBox=(TextBox)Sender;
      if (thisTextBox!=null) {
        mainForm.HistPointer=-1;
        mainForm.FirstMsg="";
      }
    }

    //--------------------------------------------------------------------------
    // Section: Events
    //--------------------------------------------------------------------------

    //--[Function: CloseTab(object Sender, EventArgs e)]--------
    private void CloseTab(object Sender, EventArgs e) {
      // Acts on the selected tab. Channels are parted with a fixed message before removal and
      // queries are just removed.
      string TabName=GetSelectedWindow();
      if (TabName!=null) {
        if (TabName.StartsWith("#")) {
          string[] Params=TabName.Split(new char[] { '¦' });
          this.mainForm.serverControl.SendRaw("PART "+Params[0]+" :Closing window", Params[1]);
          RemoveWindow(TabName);
        }
        else if (TabName.StartsWith("!")) {
          RemoveWindow(TabName);
        }
        else if (mainForm.serverControl.IsConnected(TabName)) {
          // A server tab is disconnected with the default quit message when connected; when it is
          // the last tab the main form is disposed instead of removing the page.
          mainForm.serverControl.Disconnect(TabName, mainForm.DefaultQuitMsg);
          if (this.GetWindowCount()<=1) {
            mainForm.Dispose();
          }
          else {
            RemoveWindow(TabName);
          }
        }
        else {
          if (this.GetWindowCount()<=1) {
            mainForm.Dispose();
          }
          else {
            RemoveWindow(TabName);
          }
        }
      }
    }

    //--[Function: CloseWindow(object Sender, EventArgs e)]---------------------
    private void CloseWindow(object Sender, EventArgs e) {
      // Disposed handler for forms; does nothing during a layout switch.
      if (mainForm.InterFaceChange==false) {
        FormWindow thisDoc=(FormWindow)Sender;
        if (thisDoc!=null) {
          string WindowText=thisDoc.Name;
          string[] Params=WindowText.Split(new char[] { '¦' });
          string bServer=null;
          // bServer is the key's second field, or the whole key for a server window.
          if (Params.Length==2) {
            bServer=Params[1];
          }
          else {
            bServer=Params[0];
          }

          if (WindowText!=null) {
            if (WindowText.StartsWith("#")) {
              // PART is sent only while the form is marked active, as ToggleActive sets.
              if (IsActive(WindowText)) {
                mainForm.serverControl.SendRaw("PART "+Params[0]+" :Closing window", Params[1]);
              }
	          RemoveDock(WindowText);
            }
            else if (WindowText.StartsWith("!")) {
	          RemoveDock(WindowText);
            }
            else {
              if (mainForm.serverControl.IsConnected(bServer)) {
                mainForm.serverControl.Disconnect(bServer, mainForm.DefaultQuitMsg);
              }

              // Remove channels and queries with same server.
              string[] bWindows;
              // Closing a server window also closes its channels and queries. Their keys are
              // collected first, joined by '£', because each RemoveWindow disposes a form whose
              // CloseWindow removes it from Windows, shifting the positions being walked. Example:
              // windows srvA, #a¦srvA, srvB collect '#a¦srvA'.
              string closeText=null;
              int closeText_Local=mainForm.windowControl.GetWindowCount();
              for (int iWindow=0; iWindow<closeText_Local; iWindow++) {
                if (mainForm.windowControl.GetWindowFromInt(iWindow)!=null) {
                  bWindows=mainForm.windowControl.GetWindowFromInt(iWindow).Split(new char[] { '¦' });
                  if ((bWindows.Length>1) && (bWindows[1].ToLower()==bServer.ToLower())) {
                    closeText+=bWindows[0]+"¦"+bWindows[1]+"£";
                  }
                }
              }
              closeText_Local=0;
              // The trailing '£' is cut before splitting so no empty name reaches RemoveWindow.
              if (closeText!=null) {
                if (closeText.EndsWith("£")) {
                  closeText=closeText.Substring(0, closeText.Length-1);
                }
                bWindows=closeText.Split(new char[] { '£' });
                for (int i=0; i<bWindows.Length; i++) {
                  if ((bWindows[i].Trim()!=null) && (bWindows[i].Trim()!="")) {
                    RemoveWindow(bWindows[i]);
                  }
                }
              }

              // GetWindowCount still includes this server form, so a count of 1 means it was the
              // last one and the main form is disposed; otherwise its own entries are dropped
              // through RemoveDock.
              if (this.GetWindowCount()<=1) {
                mainForm.Dispose();
              }
              else {
	            RemoveDock(WindowText);
              }
            }
          }
        }
      }
    }

	/// <summary>
	/// Runs on form Activated in window mode and on tab selection in tab mode, except during a
	/// layout switch. For the focused window it restores colour 23 and puts focus in its input box.
	/// </summary>
	public void ChangeFocus(object Sender, EventArgs e) {
      string WindowText=null;
      if (mainForm.InterFaceChange==false) {
        if (mainForm.UseTabs==false) {
          FormWindow thisDoc=(FormWindow)Sender;
          if (thisDoc!=null) {
            thisDoc.isFlashing=false;
            WindowText=thisDoc.Name;
            ActiveWindow=thisDoc.Name;

            // Scroll to bottom
            RichTextBox rtbActive=GetRichTextBox(WindowText);
            // The message box gets the same message Form_Resize and Messages_MouseClick send.
            if (rtbActive!=null) {
              Win32.SendMessage(rtbActive.Handle, 277, 7, 0);
            }

            // The active form's label gets the Fixed3D border and every other label none; names
            // are compared without regard to case.
            for (int i=0; i<mainForm.toolStrip1.Items.Count; i++) {
              ToolStripControlHost tscWindow=((ToolStripControlHost)mainForm.toolStrip1.Items[i]);
              if ((tscWindow!=null) && (tscWindow.Control!=null)) {
                Label lblThis=(Label)tscWindow.Control;
                if (lblThis!=null) {
                  if (lblThis.Name.ToLower()==thisDoc.Name.ToLower()) {
                    lblThis.BorderStyle=BorderStyle.Fixed3D;
                  }
                  else {
                    lblThis.BorderStyle=BorderStyle.None;
                  }
                }
                lblThis=null;
              }
              tscWindow=null;
            }
          }
        }
        // In tab mode no form is passed in, so the selected page's key is used.
        if (WindowText==null) {
          WindowText=GetSelectedWindow();
        }
        if (WindowText!=null) {
          if (GetWindowForeColor(WindowText)!=(Color)mainForm.Colors[23]) {
            SetWindowForeColor((Color)mainForm.Colors[23], WindowText);
          }

          // Focus TextBox
          TextBox Input=GetInputTextBox(WindowText);
          // Focus goes to the input box, so typing starts there after any switch.
          if (Input!=null) {
            Input.Focus();
          }
        }
	  }
	}

    //--[Subfunction: ChangeWindow(object Sender, MouseEventArgs e)]--------------------------
    private void ChangeWindow(object Sender, MouseEventArgs e) {
      // Left-click on a strip label. With Alt held, a channel or query form is disposed, closing
      // it through CloseWindow, while server labels ignore the click.
      if(e.Button==MouseButtons.Left) {
        Label tabLabel=(Label)Sender;
        if (tabLabel!=null) {
          if ((Control.ModifierKeys&Keys.Alt)!=0) {
            int i=GetArrayObjectFromString(tabLabel.Name);
            if (i>-1) {
              FormWindow thisWindow=(FormWindow)this.Windows[i];
              if ((thisWindow!=null) && ((thisWindow.Name.StartsWith("#")) || (thisWindow.Name.StartsWith("!")))) {
                thisWindow.Dispose();
              }
            }
          }
          else {
            // Clicking the selected window's label toggles the form's visibility, restoring it
            // first if minimized; clicking another label selects that window. Both reset the label
            // colour afterwards.
            if (tabLabel.Name==GetSelectedWindow()) {
              int i=GetArrayObjectFromString(tabLabel.Name);
              if (i>-1) {
                FormWindow thisWindow=(FormWindow)this.Windows[i];
                if (thisWindow!=null) {
                  thisWindow.isFlashing=false;
                  if (thisWindow.WindowState==FormWindowState.Minimized)
                  {
                    thisWindow.WindowState=FormWindowState.Normal;
                  }
                  if (thisWindow.Visible==false)
                  {
                    thisWindow.Visible=true;
                  }
                  else
                  {
                    thisWindow.Visible=false;
                  }
                }
              }
            }
            else {
              SetSelectedWindow(tabLabel.Name);
            }
            if (GetWindowForeColor(tabLabel.Name)!=(Color)mainForm.Colors[23])
            {
              SetWindowForeColor((Color)mainForm.Colors[23], tabLabel.Name);
            }
          }
        }	
        else {
          // Reached only when Sender is null.
          MessageBox.Show("BUG2");
        }
      }
    }

    //--[Function: OpenLink(object Sender, LinkClickedEventArgs e)]--------
    private void OpenLink(object Sender, LinkClickedEventArgs e) {
      // Opens a clicked link only when GetWebLink accepts it.
      string link=GetWebLink(e.LinkText);
      if (link==null) {
        return;
      }
      // The system's default handler is used when OpenLinksDefault is set or the LinksBrowser file
      // is missing; otherwise LinksBrowser is run with the link as its argument.
      if (mainForm.OpenLinksDefault==true) {
        Process.Start(link);
      }
      else if (File.Exists(mainForm.LinksBrowser)) {
        Process.Start(mainForm.LinksBrowser, link);
      }
      else {
        Process.Start(link);
      }
    }

    //--[Subfunction: GetWebLink(string _Text)]-------------------------------
    private static string GetWebLink(string _Text) {
      // Empty or null text gives null.
      if (String.IsNullOrEmpty(_Text)) {
        return null;
      }
      string text=_Text.Trim();
      if (text.StartsWith("www.", StringComparison.OrdinalIgnoreCase)) {
        text="http://"+text;
      }
      Uri uri;
      if (!Uri.TryCreate(text, UriKind.Absolute, out uri)) {
        return null;
      }
      // Only http and https are accepted; another scheme or unparsable text gives null, and an
      // accepted link comes back as the parsed AbsoluteUri.
      if ((uri.Scheme!=Uri.UriSchemeHttp) && (uri.Scheme!=Uri.UriSchemeHttps)) {
        return null;
      }
      return uri.AbsoluteUri;
    }
    #region Tab Menus
    //--[Function: Menu_RestoreWindow(object Sender, EventArgs e)]-----------------
    private void Menu_RestoreWindow(object Sender, EventArgs e) {
      // Each window-menu handler finds the form by the item's Name, the key AddWindow gave it.
      // Restore sets the normal state and shows an MDI child that Minimize or Form_Resize hid.
      MenuItem mnuSelected=(MenuItem)Sender;
      if (mnuSelected!=null) {
        int i=GetArrayObjectFromString(mnuSelected.Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
            thisDoc.WindowState=FormWindowState.Normal;
            if ((thisDoc.IsMdiChild==true) && (thisDoc.Visible==false)) {
              thisDoc.Visible=true;
            }
          }
        }
      }
    }

    //--[Function: Menu_MinimizeWindow(object Sender, EventArgs e)]-----------------
    private void Menu_MinimizeWindow(object Sender, EventArgs e) {
      // MDI children are hidden rather than minimized; detached forms are minimized normally.
      MenuItem mnuSelected=(MenuItem)Sender;
      if (mnuSelected!=null) {
        int i=GetArrayObjectFromString(mnuSelected.Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
            if (thisDoc.IsMdiChild==true) {
              thisDoc.Visible=false;
            }
            else {
              thisDoc.WindowState=FormWindowState.Minimized;
            }
          }
        }
      }
    }

    //--[Function: Menu_MaximizeWindow(object Sender, EventArgs e)]-----------------
    private void Menu_MaximizeWindow(object Sender, EventArgs e) {
      // Maximizes the form named by the item; unknown names do nothing.
      MenuItem mnuSelected=(MenuItem)Sender;
      if (mnuSelected!=null) {
        int i=GetArrayObjectFromString(mnuSelected.Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
            thisDoc.WindowState=FormWindowState.Maximized;
          }
        }
      }
    }

    //--[Function: Menu_NextWindow(object Sender, EventArgs e)]---------------------
    private void Menu_NextWindow(object Sender, EventArgs e) {
      // Activates the form after this one in Windows, which is also the strip order, and records
      // it as ActiveWindow; on the last form nothing happens.
      MenuItem mnuSelected=(MenuItem)Sender;
      if (mnuSelected!=null) {
        int i=GetArrayObjectFromString(mnuSelected.Name);
        if ((i>-1) && (i+1>=0) && (i+1<=Windows.Count-1)) {
          FormWindow thisDoc=(FormWindow)this.Windows[i+1];
          if (thisDoc!=null) {
            ActiveWindow=thisDoc.Name;
            thisDoc.Activate();
          }
        }
      }
    }
    
    //--[Function: Menu_PreviousWindow(object Sender, EventArgs e)]---------------------
    private void Menu_PreviousWindow(object Sender, EventArgs e) {
      // Activates the form before this one in Windows; on the first form nothing happens.
      MenuItem mnuSelected=(MenuItem)Sender;
      if (mnuSelected!=null) {
        int i=GetArrayObjectFromString(mnuSelected.Name);
        if ((i>-1) && (i-1>=0) && (i-1<=Windows.Count-1)) {
          FormWindow thisDoc=(FormWindow)this.Windows[i-1];
          if (thisDoc!=null) {
            ActiveWindow=thisDoc.Name;
            thisDoc.Activate();
          }
        }
      }
    }

    //--[Function: Menu_CloseWindow(object Sender, EventArgs e)]--------------------
    private void Menu_CloseWindow(object Sender, EventArgs e) {
      // Disposing runs CloseWindow, which parts or disconnects and cleans up.
      MenuItem mnuSelected=(MenuItem)Sender;
      if (mnuSelected!=null) {
        int i=GetArrayObjectFromString(mnuSelected.Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
            thisDoc.Dispose();
          }
        }
      }
    }

    //--[Function: Menu_DockWindow(object Sender, EventArgs e)]-----
    private void Menu_DockWindow(object Sender, EventArgs e) {
      // Switches the form between MDI child and top-level through AttachDetachWindow.
      MenuItem mnuSelected=(MenuItem)Sender;
      if (mnuSelected!=null) {
        int i=GetArrayObjectFromString(mnuSelected.Name);
        if (i>-1) {
          FormWindow thisDoc=(FormWindow)this.Windows[i];
          if (thisDoc!=null) {
            AttachDetachWindow(thisDoc.Name);
          }
        }
      }
    }
    #endregion

    //--[Function: UserMenu_OpenUserTab(object Sender, EventArgs e)]----------
    private void UserMenu_OpenUserTab(object Sender, EventArgs e) {
      // Opens or focuses a query for the nick selected in the current channel's list.
      string thisWindow=GetSelectedWindow();
      if (thisWindow!=null) {
        ListBox thisListBox=GetListBox(thisWindow);
        if ((thisListBox!=null) && (thisListBox.SelectedItem!=null)) {
          string nick=thisListBox.SelectedItem.ToString();
          // One leading '@', '%' or '+' is removed from the listed name.
          if (nick.StartsWith("@") || nick.StartsWith("%") || nick.StartsWith("+")) {
            nick=nick.Substring(1);
          }

          string[] Params=thisWindow.Split(new char[] { '¦' });
          if (nick!=null) {
            // The query key is '!'+lower-case nick+'¦'+server, which matches what AddWindow builds
            // from '!'+nick because it lower-cases the target.
            if (!CheckWindow("!"+nick.ToLower()+"¦"+Params[1])) {
              // A new query shows the user's ident@host from the channel's Users, keyed by
              // lower-case nick: in the title as 'nick - ident@host' when window mode hides
              // topics, otherwise in an empty topic box.
              AddWindow("!"+nick, Params[1], mainForm.UseTabs, true, "", 0);
              ChannelControl Channel=this.mainForm.Channel(thisWindow);
			  if (Channel!=null)
			  {
			    if (Channel.Users.ContainsKey(nick.ToLower())) {
                  ChannelControl.User User=(ChannelControl.User)Channel.Users[nick.ToLower()];
                  if (User!=null) {
                    if ((mainForm.UseTabs==false) && (this.mainForm.ShowTopic==false)) {
                      SetWindowText("!"+nick.ToLower()+"¦"+Params[1], nick+" - "+User.Ident+"@"+User.Host, false);
                    }
                    else {
                      TextBox txtTopic=GetTopicTextBox("!"+nick.ToLower()+"¦"+Params[1]);
                      if ((txtTopic!=null) && (txtTopic.Text=="")) {
                        txtTopic.Text=User.Ident+"@"+User.Host;
                      }
					}
				  }
				}
              }
            }
            else {
              // An existing query has its topic box set to ident@host when it differs, then is
              // selected.
              ChannelControl Channel=this.mainForm.Channel(thisWindow);
			  if ((Channel!=null) && (Channel.Users.ContainsKey(nick.ToLower())))
			  {
                ChannelControl.User User=(ChannelControl.User)Channel.Users[nick.ToLower()];
                if (User!=null) {
                  TextBox txtTopic=GetTopicTextBox("!"+nick.ToLower()+"¦"+Params[1]);
                  if ((txtTopic!=null) && (txtTopic.Text!=User.Ident+"@"+User.Host)) {
                    txtTopic.Text=User.Ident+"@"+User.Host;
                  }
				}
				
			  }
              SetSelectedWindow("!"+nick.ToLower()+"¦"+Params[1]);
            }
          }
        }
      }
    }

    //--[Function: Messages_OpenUserTab(object Sender, EventArgs e)]----------
    private void Messages_OpenUserTab(object Sender, EventArgs e) {
      // Same as UserMenu_OpenUserTab, but the nick is the menu item's Name, set by
      // RefreshChannelMenu's user menu, and no prefix is removed.
      MenuItem thisItem=(MenuItem)Sender;
      string thisWindow=GetSelectedWindow();
      if ((thisWindow!=null) && (thisItem!=null)) {
        string[] Params=thisWindow.Split(new char[] { '¦' });
        string nick=thisItem.Name;
        if (nick!=null) {
          if (!CheckWindow("!"+nick.ToLower()+"¦"+Params[1])) {
            AddWindow("!"+nick, Params[1], mainForm.UseTabs, true, "", 0);
            ChannelControl Channel=this.mainForm.Channel(thisWindow);
            if (Channel!=null) {
              if (Channel.Users.ContainsKey(nick.ToLower())) {
                ChannelControl.User User=(ChannelControl.User)Channel.Users[nick.ToLower()];
                if (User!=null) {
                  if ((mainForm.UseTabs==false) && (this.mainForm.ShowTopic==false)) {
                    SetWindowText("!"+nick.ToLower()+"¦"+Params[1], nick+" - "+User.Ident+"@"+User.Host, false);
                  }
                  else {
                    TextBox txtTopic=GetTopicTextBox("!"+nick.ToLower()+"¦"+Params[1]);
                    if ((txtTopic!=null) && (txtTopic.Text=="")) {
                        txtTopic.Text=User.Ident+"@"+User.Host;
                    }
                  }
                }
              }
            }
          }
          else {
            ChannelControl Channel=this.mainForm.Channel(thisWindow);
			if (Channel!=null)
			{
			  if (Channel.Users.ContainsKey(nick.ToLower()))
			  {
                ChannelControl.User User=(ChannelControl.User)Channel.Users[nick.ToLower()];
                if (User!=null) {
                  TextBox txtTopic=GetTopicTextBox("!"+nick.ToLower()+"¦"+Params[1]);
                  if ((txtTopic!=null) && (txtTopic.Text!=User.Ident+"@"+User.Host)) {
                    txtTopic.Text=User.Ident+"@"+User.Host;
                  }
				}
			  }
			}
            SetSelectedWindow("!"+nick.ToLower()+"¦"+Params[1]);
          }
        }
      }
    }

    //--[Function: Messages_UserMenuClick(object Sender, EventArgs e)]-----------
    private void Messages_UserMenuClick(object Sender, EventArgs e) {
      // Sends '/'+Tag+' '+nick through mainForm.ParseOutput for the selected window. Example: Tag
      // 'whois' and Name 'nick' give '/whois nick'.
      string thisWindow=GetSelectedWindow();
      MenuItem thisMenu=(MenuItem)Sender;
      if ((thisWindow!=null) && (thisMenu!=null)) {
        mainForm.ParseOutput("/"+thisMenu.Tag+" "+thisMenu.Name, thisWindow);
      }
    }

    //--[Function: UserMenu_Click(object Sender, EventArgs e)]---------------
    private void UserMenu_Click(object Sender, EventArgs e) {
      // Same command form with the nick selected in the user list, one leading '@', '%' or '+'
      // removed. Example: selection '@op' with Tag 'kick' gives '/kick op'.
      MenuItem thisItem=(MenuItem)Sender;
      string thisWindow=GetSelectedWindow();
      if ((thisWindow!=null) && (thisItem!=null)) {
        ListBox thisListBox=GetListBox(thisWindow);
        if ((thisListBox!=null) && (thisListBox.SelectedItem!=null)) {
          string nick=thisListBox.SelectedItem.ToString();
          if (nick.StartsWith("@") || nick.StartsWith("%") || nick.StartsWith("+")) {
            nick=nick.Substring(1);
          }
          mainForm.ParseOutput("/"+thisItem.Tag+" "+nick, thisWindow);        
        }
      }
    }

    //--[Function: MessagesMenu_CloseWindow(object Sender, EventArgs e)]------
    private void MessagesMenu_CloseWindow(object Sender, EventArgs e) {
      // Tab mode closes the selected tab through CloseTab; window mode disposes the form named by
      // the item, which runs CloseWindow.
      MenuItem thisItem=(MenuItem)Sender;
      if (thisItem!=null) {
        if (mainForm.UseTabs) {
          CloseTab(this, new EventArgs());
        }
        else {
          int i=GetArrayObjectFromString(thisItem.Name.ToLower());
          if (i>-1) {
            FormWindow thisDoc=(FormWindow)this.Windows[i];
            if (thisDoc!=null) {
              thisDoc.Dispose();
            }
          }
        }
      }
    }

    //--[Function: ChannelMenu_Click(object Sender, EventArgs e)]---------------
    private void ChannelMenu_Click(object Sender, EventArgs e) {
      // The item's Checked state mirrors the channel's current mode, so a checked item removes the
      // mode and an unchecked one sets it. Example: Name '#chan¦srv', Tag 'm', unchecked sends
      // 'MODE #chan +m' to srv. The check mark is not changed here; the next rebuilt menu reads
      // the flags again.
      MenuItem mnuSelected=(MenuItem)Sender;
      if (mnuSelected!=null) {
        string[] Params=mnuSelected.Name.Split(new char[] { '¦' });
        if (Params.Length==2) {
          mainForm.serverControl.SendRaw("MODE "+Params[0]+" "+(mnuSelected.Checked==true?"-"+mnuSelected.Tag:"+"+mnuSelected.Tag), Params[1]);
        }
      }
    }

    //--[Function: MenuServer_Ping(object Sender, EventArgs e)]--------------------
    private void MenuServer_Ping(object Sender, EventArgs e) {
      // Sends PING with the local time as text to the server named by the item.
      MenuItem mnuSelected=(MenuItem)Sender;
      if (mnuSelected!=null) {
        mainForm.serverControl.SendRaw("PING "+DateTime.Now.ToString(), mnuSelected.Name);
      }
    }
    
    //--[Function: MenuServer_Disconnect(object Sender, EventArgs e)]--------------
    private void MenuServer_Disconnect(object Sender, EventArgs e) {
      // Disconnects the item's server with the default quit message; the window stays open.
      MenuItem mnuSelected=(MenuItem)Sender;
      if (mnuSelected!=null) {
        mainForm.serverControl.Disconnect(mnuSelected.Name, mainForm.DefaultQuitMsg);
      }
    }

    //--[Function: Form_Resize(object Sender, EventArgs e)]---------------
    private void Form_Resize(object Sender, EventArgs e)
	{
      // Only for MDI children: a minimized one is hidden; ChangeWindow, SetSelectedWindow and the
      // Restore menu show it again. The message box then gets the same message ChangeFocus sends.
      FormWindow thisDoc=(FormWindow)Sender;
	  if ((thisDoc!=null) && (thisDoc.IsMdiChild==true)) {
	    if ((thisDoc.WindowState==FormWindowState.Minimized)) {
	      thisDoc.Visible=false;
	    }

	    RichTextBox rtbThis=GetRichTextBox(thisDoc.Name);
	    if (rtbThis!=null) {
          Win32.SendMessage(rtbThis.Handle, 277, 7, 0);
        }
      }
    }

    //--[Function: Messages_MouseWheel(object Sender, MouseEventArgs e)]----
    private void Messages_MouseWheel(object Sender, MouseEventArgs e) {
      // Any wheel turn over a message box puts focus in the window's input box; the window is the
      // owning form's Name in window mode and the selected tab in tab mode.
      RichTextBox txtBox=(RichTextBox)Sender;
      if ((txtBox!=null) && (e.Delta!=0)) {
        string windowName=null;
        if (mainForm.UseTabs==false) {
          windowName=txtBox.FindForm().Name;
        }
        else {
          windowName=GetSelectedWindow();
        }

        TextBox input=GetInputTextBox(windowName);
        if (input!=null) {
          input.Focus();
        }
      }
    }

    //--[Function: Input_MouseWheel(object Sender, MouseEventArgs e)]----
    private void Input_MouseWheel(object Sender, MouseEventArgs e) {
      // Scrolls the message box from the input box, finding the window the same way as the other
      // message handlers.
      TextBox txtBox=(TextBox)Sender;
      if (txtBox!=null) {
        string windowName=null;
        if (mainForm.UseTabs==false) {
          windowName=txtBox.FindForm().Name;
        }
        else {
          windowName=GetSelectedWindow();
        }
        if (windowName!=null) {
          RichTextBox rtb=GetRichTextBox(windowName);
          if (rtb!=null) {
            // Message 277 is sent to the message box with 0 for a forward turn (positive Delta)
            // and 1 for a backward turn; zero Delta sends nothing.
            if (e.Delta>0) {
              Win32.SendMessage(rtb.Handle, 277, 0, 0);
            }
            else if (e.Delta<0) {
              Win32.SendMessage(rtb.Handle, 277, 1, 0);
            }
          }
        }
      }
    }

    //--[Function: Messages_MouseClick(object Sender, MouseEventArgs e)]-----
    private void Messages_MouseClick(object Sender, MouseEventArgs e) {
      // Runs on click and mouse-up, and does nothing while text is selected, so selecting text in
      // the message box is not interrupted.
      RichTextBox thisRTB=(RichTextBox)Sender;
      if ((thisRTB!=null) && (thisRTB.SelectedText=="")) {
        string windowText=null;
        if (mainForm.UseTabs==false) {
          windowText=thisRTB.FindForm().Name;
        }
        else {
          windowText=GetSelectedWindow();
        }
        TextBox txtInput=GetInputTextBox(windowText);
        if (txtInput!=null) {
          // When GetScrollPos reports 0 the box gets the same message ChangeFocus sends, then
          // focus goes to the input box.
          if (Win32.GetScrollPos(thisRTB.Handle, 1)==0) {
            Win32.SendMessage(thisRTB.Handle, 277, 7, 0);
          }
          txtInput.Focus();
        }
      }
    }

    //--[Function: Messages_KeyUp(object Sender, EventArgs e)]-----
    private void Messages_KeyUp(object Sender, EventArgs e) {
      // Any key released in the message box sends focus back to the input box.
      RichTextBox thisRTB=(RichTextBox)Sender;
      if (thisRTB!=null) {
        string windowText=null;
        if (mainForm.UseTabs==false) {
          windowText=thisRTB.FindForm().Name;
        }
        else {
          windowText=GetSelectedWindow();
        }
        TextBox txtInput=GetInputTextBox(windowText);
        if (txtInput!=null) {
          txtInput.Focus();
        }
      }
    }

    //--[Function: Messages_Click(object Sender, EventArgs e)]------------
    private void Messages_Click(object Sender, EventArgs e) {
      // Joins a channel named by the word at the caret; the server is the key's second field, or
      // the key itself for a server window.
      RichTextBox thisRTB=(RichTextBox)Sender;
      if (thisRTB!=null) {
        string windowText=null;
        if (mainForm.UseTabs==false) {
          windowText=thisRTB.FindForm().Name;
        }
        else {
          windowText=GetSelectedWindow();
        }

        if (windowText!=null) {
          string[] Param=windowText.Split(new char[] { '¦' });

	      // A space is appended so the last word also ends in one; the word runs from the last
	      // space before the caret to the next space. Example: 'join #chan now' with the caret at
	      // 7 gives spaces at 4 and 10 and the word '#chan'.
	      int iPos=thisRTB.SelectionStart;
	      string txt=thisRTB.Text+" ";
	      if (iPos>0) {
	        int pPre=txt.LastIndexOf (' ', iPos-1);
	        int pPost=txt.IndexOf (' ', iPos);
	        if (pPost>pPre) {
			  string strLink=txt.Substring(pPre, pPost-pPre).Trim();
			  // Words containing a backslash followed by 'n' are skipped, and colons are removed
			  // from the channel name before JOIN.
			  if ((strLink.StartsWith("#")) && (strLink.IndexOf("\\n")==-1)) {
                mainForm.serverControl.SendRaw("JOIN "+strLink.Replace(":", ""), (Param.Length==2?Param[1]:Param[0]));
			  }
			}
		  }
		}
      }
    }

    //--[Function: Messages_MouseMove(object Sender, MouseEventArgs e)]---
    private void Messages_MouseMove(object Sender, MouseEventArgs e) {
      // Finds the word under the pointer the same way as Messages_Click, using the character index
      // at the pointer; the window key is the owning form's Name.
      RichTextBox thisRTB=(RichTextBox)Sender;
      if (thisRTB!=null) {
        Point pt=new Point(e.X, e.Y);
        int iPos=thisRTB.GetCharIndexFromPosition(pt);
        if ((iPos>0)  && (iPos<=thisRTB.Text.Length)) {
          string txt=thisRTB.Text+" ";
          int pPre=txt.LastIndexOf (' ', iPos-1);
          int pPost=txt.IndexOf (' ', iPos);
          // Both surrounding spaces must lie inside the text and after position 0, so a word at
          // the very start gets no menu change.
          if ((pPre>0) && (pPre<txt.Length) && (pPost>0) && (pPost<txt.Length) && (pPost>pPre)) {
            string strLink=txt.Substring(pPre, pPost-pPre).Trim();
			if ((strLink.StartsWith("#")) && (strLink.IndexOf("\\n")==-1)) {
              if (thisRTB.Cursor!=Cursors.Hand) {
                thisRTB.Cursor=Cursors.Hand;
              }
              RefreshChannelMenu(thisRTB.FindForm().Name, 1, strLink);
			}
			else {
              // Angle brackets are stripped so a nick written as '<abc>' matches 'abc'. A nick
              // present in this window's channel gets a hand cursor and the user menu; anything
              // else restores the arrow and the channel menu.
              strLink=strLink.Replace("<", "").Replace(">", "");
              ChannelControl Channel=this.mainForm.Channel(thisRTB.FindForm().Name);
			  if ((Channel!=null) && (Channel.Users.ContainsKey(strLink.ToLower())))
			  {
		        if (thisRTB.Cursor!=Cursors.Hand) {
	              thisRTB.Cursor=Cursors.Hand;
                }
                RefreshChannelMenu(thisRTB.FindForm().Name, 2, strLink);
			  }
			  else {
		        if (thisRTB.Cursor!=Cursors.Arrow) {
	              thisRTB.Cursor=Cursors.Arrow;
                }
                RefreshChannelMenu(thisRTB.FindForm().Name, 0, "");
			  }
			}
		  }
		}
	  }
	}
  }
}
