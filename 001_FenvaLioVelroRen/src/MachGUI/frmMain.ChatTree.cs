/*
 * Keeps the chats tree, the sessions list and the chat tab in step with chat and operator state
 * changes. UpdateChatView walks a batch of GuiChat objects and branches on each one's Status:
 * removal, incoming transfer request, new insert, duplicate accepted insert, accepted transfer, or
 * plain update. Many branches write the next Status back into the chat, so a later batch holding
 * the same chat takes a different branch. Chat nodes sit under site nodes, then queue nodes:
 * directly under the queue while unowned, or under the owning operator's node; the find, remove
 * and insert helpers all walk that shape. Most methods build a FullLock over the controls they
 * touch, work only when IsLocked is true, then call Unlock.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing.Text;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public partial class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Applies one batch of chat changes to the UI, handling each chat by its Status. The
		/// m_bChatTVPreviouslyLoaded flag makes several branches build a fresh node with
		/// CreateChatNode instead of using the result of a tree search.
		/// </summary>
		private void UpdateChatView( ArrayList arChats )
		{
			const string szFuncName = "frmMain.UpdateChatView()";
			bool bForceUnlock = true;
			bool bSuppressTimeoutException = true;
			bool bMTA = false;
			int nTimeout = LOCK_TIMEOUT;

			// The lock names the chat tab, the chat control and the action buttons; the whole
			// update runs only when it is held.
			FullLock cLock=new FullLock( szFuncName,
					bForceUnlock,
					bSuppressTimeoutException,
					bMTA,
					nTimeout,
					m_tpChat,
					m_ChatCtrl,
					m_btnAcceptChat,
					m_btnJoinChat,
					m_btnJoinChatAsCoach,
					m_btnEndChat ); 
			if( cLock.IsLocked )
			{	// update TreeView
				// Captured before any node moves; set to null once its node is removed so later
				// comparisons cannot match a detached node.
				TreeNode tnSelected = m_tvChats.SelectedNode;
				// Declared outside the loop, so a node removed for one chat is still held while
				// later chats in the same batch are processed.
				TreeNode tnRemovedNode=null;

				foreach( GuiChat ch in arChats )
				{
					// Every chat in the batch is dumped to the trace output before it is handled.
					string sChat=string.Format(
							"   Status:             {0}\r\n" +
							"   SiteID:             {1}\r\n" +
							"   ChatID:             {2}\r\n" +
							"   QueueID:            {3}\r\n" +
							"   ChatName:           {4}\r\n" +
							"   ChatSegments:       {5}\r\n" +
							"   #Operators in chat: {6}\r\n" +
							"   BeenAccepted:       {7}\r\n" +
							"   ChatText:           {8}\r\n",
							ch.Status.ToString(),
							ch.SiteID.ToString(),
							ch.ChatID.ToString(),
							ch.QueueID.ToString(),
							ch.ChatName,
							ch.Segments.Count.ToString(),
							ch.ParticipatingOperatorsIDs.Count.ToString(),
							ch.BeenAccepted.ToString(),
							ch.LastTextSeg );

					Trace.WriteLine( sChat );
					
					if( GuiChatStatus.WaitingToRemoveChat == ch.Status )
					{
						// When the tree was not loaded before, the search result is replaced by a
						// new unattached node, so the cleanup below still runs for a chat the tree
						// never showed.
						tnRemovedNode= RemoveChatFromChatTV( ch );
						if(!m_bChatTVPreviouslyLoaded)
							tnRemovedNode=this.CreateChatNode( ch );

						// Null here means the chat had no node anywhere under the site and queue
						// nodes.
						if( null == tnRemovedNode )
						{
							Trace.WriteLine( "   ERROR: Tried to remove a chat that had no node" );
						}
						else
						{
							// Only the first session item whose SessionGuid matches is cleared.
							// Every item Tag is cast to GuiSiteSession, so an item with any other
							// Tag throws.
							foreach( ListViewItem lvItem in this.m_lvSessions.Items )
							{	// find and clear the chat from the session list
								Guid sessionGuid = ((GuiSiteSession)lvItem.Tag).SessionGuid;
								if( sessionGuid == ch.SessionGuid )
								{
									lvItem.SubItems[S_CURRENT_CHAT].Text=""; // no chats matching
									ListViewHelper.SetSubItemIcon( lvItem , S_CURRENT_CHAT , IMG_BLANK );
									break;
								}
							}

							// Twelve nulls blank all the visitor details once the chat is gone.
							this.UpdateVisitorInfo( null,null,null,null,
								null,null,null,null,null,null,
								null,null);

							if( null!=tnRemovedNode )
							if( tnRemovedNode == tnSelected)
							{	// this chat was selected and is now deleted, so disable buttons and textbox
								// Only done when the removed node was the selection captured at
								// the start of the call.
								m_btnAcceptChat.Enabled=false;
								m_btnJoinChat.Enabled=false;
								m_btnJoinChatAsCoach.Enabled=false;
								m_btnXFRChat.Enabled=false;
								m_btnEndChat.Enabled=false;
							}
							if( tnRemovedNode==tnSelected ) tnSelected = null;
							// The finish notice goes out for every chat removed through this
							// branch.
							NotifyOperator( VelroRenNotifications.ChatFinished,
								"Chat ended",
								"Chat '"+ch.ChatName+"' has just finished",
								true );
						}
					}
					else if( GuiChatStatus.XfrRequestSent == ch.Status )
					{	// part of transfer request where an operator has chosen to transfer a chat
						// to us

						TreeNode tn = FindChatTreeNode( ch );
						// Without a previously loaded tree the node is built and inserted expanded
						// but not selected.
						if(!m_bChatTVPreviouslyLoaded)
						{
							tn=this.CreateChatNode( ch );
							InsertChatNodeInChatsTV( tn , true , false , ReasonForInsert.FirstLogin );
						}
						// The transfer icon is applied only once. When the node already shows it,
						// the chat's ImageIndex and the session list icon are left alone too.
						if( null != tn && tn.ImageIndex != IMG16_XFR_CHAT )
						{
							tn.ImageIndex = tn.SelectedImageIndex = IMG16_XFR_CHAT;
							if( null!=ch && IMG16_XFR_CHAT != ch.ImageIndex )
							{
								ch.ImageIndex = IMG16_XFR_CHAT;
								ListViewItem lvi = GetListViewItem( m_lvSessions , ch.SessionGuid );
								if( null != lvi )
								ListViewHelper.SetSubItemIcon( lvi , S_CURRENT_CHAT , IMG16_XFR_CHAT );
							}
							Trace.WriteLine( "Changing to transfer icon" );
						}

						// When this operator has the chat selected, a different chat object is
						// swapped into the control; the same object instead gets its spooled
						// segments written and the operator enabled.
						if( null!=tnSelected && tn==tnSelected )
						{	// this operator has this chat selected currently
							m_tvChats.SelectedNode = tn;
							
							Trace.WriteLine( "Updating the transfering chat in the ChatCtrl" );
							if( m_ChatCtrl.Chat!= ch )
							{
								m_ChatCtrl.Chat = ch;
								m_tpChat.Text = "Chat: " + ch.ChatName;
							}
							else
							{
								m_ChatCtrl.WriteSegmentsToChat( ch.DespoolChatSegments );
								m_ChatCtrl.EnableOperatorInChat();
							}
						}

						// Only the target operator expands the node and sends the hidden XfrAccept
						// segment.
						if( ch.TargetOperatorID == m_OperatorMe.OperatorID )
						{	// this is a transfer request to me personally
							// so open the node
							if( null != tn ) tn.Expand();
							Trace.WriteLine("Sending out an XfrAccept");
							SendSystemChatSegment( ch , SegmentAction.XfrAccept , false ,
								m_OperatorMe ); // hidden chatseg to all
						}

						// Both the operator giving the chat and the operator receiving it see the
						// notice.
						if( ch.TransferToOperatorID == m_OperatorMe.OperatorID ||
							ch.TransferFromOperatorID == m_OperatorMe.OperatorID)
						{	// display notification
							string msg = string.Format( "Chat:  {0}\r\nFrom:  {1}\r\nTo  {2}" ,
								ch.ChatName ,
								m_DataMgr.GetOperator(ch.TransferFromOperatorID),
								m_DataMgr.GetOperator(ch.TransferToOperatorID)
								);
							NotifyOperator( VelroRenNotifications.ChatTransferAccepted,
								"Chat transferred", msg, false );
						}
					}
					else
					{
						// The node that the session list and button updates below act on.
						TreeNode tnToSelect=null;

						if( GuiChatStatus.WaitingToInsertNewChat == ch.Status )
						{
							// Inserted neither expanded nor selected. A chat that arrives already
							// accepted goes straight to MovedAcceptedChat, so it skips the
							// new-chat notice further down.
							tnToSelect = this.CreateChatNode( ch );
							InsertChatNodeInChatsTV( tnToSelect , false , false , ReasonForInsert.NewChat );
							if( ch.BeenAccepted )
								ch.Status = GuiChatStatus.MovedAcceptedChat;
							else
								ch.Status=GuiChatStatus.InsertedNewChat;
						}
						else if( GuiChatStatus.InsertedNewChat == ch.Status &&
							ch.BeenAccepted)// handle the situation where we received a duplicate chat insert
						{
							// A chat still marked InsertedNewChat but now accepted is taken out of
							// its queue. Because ChatOwner is now set, InsertChatNodeInChatsTV
							// puts it back under the owner's operator node.
							tnToSelect = RemoveChatFromChatTV( ch );
							if( tnToSelect==tnSelected ) tnSelected = null;

							if( null == tnToSelect )
							{
								Trace.WriteLine( "ERROR: Unable to insert a chat" );
							}
							else
							{
								// Reference comparison against this operator's own GuiOperator
								// object.
								bool bIsYourChat = ch.ChatOwner == this.m_OperatorMe;
								InsertChatNodeInChatsTV( tnToSelect , true , bIsYourChat ,
									ReasonForInsert.ChatAccepted );
								string treeNodeText = ch.ChatName + " "
									+ FormatOperatorNamesInChat(
										ch.ParticipatingOperatorsIDs );
								tnToSelect.Text = treeNodeText;

								tnToSelect.ImageIndex = tnToSelect.SelectedImageIndex =
									IMG_CHAT;
								ch.Status=GuiChatStatus.MovedAcceptedChat;

								if( bIsYourChat )
								{
									// The owner is taken straight to the chat tab with focus in
									// the chat.
									m_TabPages.SelectedTab = m_tpChat;
									this.m_ChatCtrl.SetChatFocus();
								}
							}
						}
						else
						{
							if( GuiChatStatus.XfrAccepted == ch.Status )
							{
								// An accepted transfer moves the node under the new owner. It is
								// selected only for the operator who transferred the chat away.
								tnToSelect = RemoveChatFromChatTV( ch );
								if( tnToSelect==tnSelected ) tnSelected = null;

								if(!m_bChatTVPreviouslyLoaded)
									tnToSelect=CreateChatNode( ch );

								bool bYouWereTransfered = ch.TransferFromOperatorID ==
									m_OperatorMe.OperatorID;
								tnToSelect=InsertChatNodeInChatsTV( tnToSelect ,
									true , bYouWereTransfered , ReasonForInsert.TransferAccepted );
								// The leave segment is sent only when the tree was already loaded,
								// not while the tree is being rebuilt.
								if( bYouWereTransfered && this.m_bChatTVPreviouslyLoaded )
								{
									Trace.WriteLine("      Sending leave segment");
									SendSystemChatSegment( ch , SegmentAction.OperatorLeft,false );
								}

								// With one participant left the transfer is complete. Otherwise
								// WaitingToRemoveTransferrer makes a later update restore the
								// normal icon once the transferrer is gone from the list.
								if( 1 == ch.ParticipatingOperatorsIDs.Count )
								{	// last operator
									ch.Status = GuiChatStatus.MovedAcceptedChat;
									tnToSelect.ImageIndex = tnToSelect.SelectedImageIndex = IMG_CHAT;
								}
								else
								{	// more operators left in the chat
									ch.Status = GuiChatStatus.WaitingToRemoveTransferrer;
								}
							}
							else
							{	// update chat by finding node first
								// Plain update: the existing node is found by site, queue and
								// ChatID.
								tnToSelect = FindChatTreeNode( ch );
								if(!m_bChatTVPreviouslyLoaded)
								{
									tnToSelect = CreateChatNode( ch );
									InsertChatNodeInChatsTV( tnToSelect , false , false ,
										ReasonForInsert.FirstLogin );
								}

								if( null == tnToSelect )
								{	// must not be on the tree yet
									Trace.WriteLine("ERROR - Unable to find tree node for chat " + ch.ChatName );
								}
								else
								{
									ArrayList ops = ch.ParticipatingOperatorsIDs;
									// Finishes a transfer begun in the XfrAccepted branch once
									// TransferFromOperatorID no longer appears among the
									// participants.
									if( GuiChatStatus.WaitingToRemoveTransferrer == ch.Status &&
										!ops.Contains( ch.TransferFromOperatorID ))
									{	// the transferring operator has successfully left
										// put the normal icon back as a sign of success
										tnToSelect.ImageIndex = IMG_CHAT;
										tnToSelect.SelectedImageIndex = IMG_CHAT;
										ch.Status = GuiChatStatus.MovedAcceptedChat;
										Trace.WriteLine( "Changing the icon back from transferring" );
									}

									// For an unowned chat the parent is a queue node, so parent is
									// null and the ownership check is skipped.
									GuiOperator parent = tnToSelect.Parent.Tag as GuiOperator;
									if( null!=parent && parent!=ch.ChatOwner )
									{	// ownership has changed!
										// The node is moved under the new owner's operator node;
										// the notice is skipped when this operator was the
										// previous owner.
										tnToSelect = RemoveChatFromChatTV( ch );
										if( tnToSelect==tnSelected ) tnSelected = null;
										
										tnToSelect = InsertChatNodeInChatsTV(tnToSelect , true , false ,
											ReasonForInsert.Unknown );

										if( parent != m_OperatorMe )
											NotifyOperator( VelroRenNotifications.Chat,
												"Chat Ownership Changed" ,
												"Operator "+parent.OperatorLogin+" left chat '"
												+ch.ChatName+"'. "+ch.ChatOwner.OperatorLogin
												+ " now owns the chat." ,
												true );
									}
									// The node text is rebuilt only when participants changed, and
									// the flag is reset so the next update does not rebuild it
									// again.
									if( ch.DisplayedParticipantsChanged )
									{
										string szOperators = FormatOperatorNamesInChat( ops );
										tnToSelect.Text = ch.ChatName + " " + szOperators;
										ch.DisplayedParticipantsChanged = false;
									}
								}
							}

							// update session list for matching chat
							if( null != tnToSelect )
							{
								// The session item's text and icon are only rewritten when its
								// text differs from the node's. The loop stops at the first
								// matching session.
								foreach( ListViewItem it in this.m_lvSessions.Items )
								{
									Guid g = ((GuiSiteSession)it.Tag).SessionGuid;
									if( g == ch.SessionGuid )
									{
										if( it.SubItems[S_CURRENT_CHAT].Text != tnToSelect.Text )
										{
											it.SubItems[S_CURRENT_CHAT].Text = tnToSelect.Text;
											// The chat's ImageIndex caches the last icon written,
											// so an unchanged icon is not set again.
											int imageIndex = GetChatImageIndexFromState( ch );
											if( null!= ch
												&& imageIndex != ch.ImageIndex )
											{
												ch.ImageIndex = imageIndex;
												ListViewHelper.SetSubItemIcon( it , S_CURRENT_CHAT , imageIndex );
											}
										}
										break;
									}
								}
							}

							// find out if its currently selected in the chatCtrl
							if( null != tnRemovedNode && null != tnSelected
								&& tnSelected == tnRemovedNode)
							{
								// Empties the chat tab and disables the action buttons when the
								// selected node was the one removed.
								m_tpChat.Text = "Chat:";
								m_ChatCtrl.Chat = null;
								m_btnAcceptChat.Enabled=false;
								m_btnJoinChat.Enabled=false;
								m_btnJoinChatAsCoach.Enabled=false;
								m_btnEndChat.Enabled=false;
							}
							else if( null != tnSelected && tnToSelect == tnSelected )
							{
								if( m_ChatCtrl.Chat != ch )	// just in case we got switched to a different chat session
								{
									m_ChatCtrl.Chat = ch;
									m_tpChat.Text = "Chat: " + ch.ChatName;
								}
								else
								{
									m_ChatCtrl.WriteSegmentsToChat( ch.DespoolChatSegments );
									m_ChatCtrl.EnableOperatorInChat();
								}

								// Example: an operator already in an accepted chat with two
								// participants gets Accept and both Join buttons disabled, and End
								// enabled, labelled Leave and 80 wide. With one participant the
								// label is End and the width 60.
								bool bAlreadyJoined=ch.ParticipatingOperatorsIDs.Contains( m_OperatorMe.OperatorID );

								m_btnAcceptChat.Enabled= ! ( bAlreadyJoined || ch.BeenAccepted );
								m_btnJoinChat.Enabled= ! ( bAlreadyJoined || ch.CurrentlyTransferring );
								m_btnJoinChatAsCoach.Enabled = ! ( bAlreadyJoined || ch.CurrentlyTransferring );
								m_btnEndChat.Enabled = bAlreadyJoined && !ch.CurrentlyTransferring;
								m_btnEndChat.Text=(1==ch.ParticipatingOperatorsIDs.Count?"         End":"         Leave");
								m_btnEndChat.Width=(1==ch.ParticipatingOperatorsIDs.Count?60:80);

								// The transfer button is enabled from whatever BuildXfrListMenu
								// returns.
								m_btnXFRChat.Enabled = this.BuildXfrListMenu();
							}
						}
					
						// The new-chat notice goes only to operators whose active queues include
						// the chat's queue.
						if( GuiChatStatus.InsertedNewChat == ch.Status &&
							m_OperatorMe.ActiveQueueIDs.Contains( ch.QueueID ) )
						{
							NotifyOperator( VelroRenNotifications.NewChat,
								"New Chat",
								"Chat '"+ch.ChatName+"' is waiting to be answered" , true );
						}
						else if( ch.ParticipatingOperatorsIDs.Contains( m_OperatorMe.OperatorID ) )
						{	// this is a chat update for a chat we are involved in
							string szActionName=null;
							string szActionText=null;
							ArrayList chatSegments = ch.Segments;
							// Reads the newest segment, so a chat reaching this point needs at
							// least one segment.
							ChatSegment s=chatSegments[chatSegments.Count-1] as ChatSegment;
							switch( s.SegmentAction )
							{
								case SegmentAction.SimpleChat:
									{	// only in the case of an operator entering something AFTER
										// they get this should we display a popup
										if( s.OperatorID!=m_OperatorMe.OperatorID)
										{
											szActionName="Chat: "+ch.ChatName;
											// An empty session cookie marks an operator's segment.
											// Operator ID -1 then has no login to look up, so the
											// raw text is shown.
											if( System.Guid.Empty == s.SessionCookie )
											{	// came from an operator
												if( -1 == s.OperatorID)
												{
													szActionText = s.Text;
													Trace.WriteLine("Error: Chat segment came in"
														+" with an empty session guid and operator ID = -1");
												}
												else
												szActionText = "Operator " +
													m_DataMgr.GetOperator(s.OperatorID).OperatorLogin
													+" says:\r\n" + s.Text;
											}
											else
												szActionText = "Visitor says:\r\n" + s.Text;
										}
										NotifyOperator( VelroRenNotifications.ChatSegment,
											szActionName , szActionText , true );
									}
									break;
								case SegmentAction.OperatorJoined:
									{
										if( s.OperatorID!=m_OperatorMe.OperatorID)
										{
											ArrayList ops=ch.ParticipatingOperatorsIDs;
											// The joiner's name comes from the last ID in the
											// participant list, not from the segment. The notice
											// type follows the chat's Private flag.
											int opId=(int)ops[ops.Count-1];
											if(opId!=this.m_OperatorMe.OperatorID)
											{
												GuiOperator op=m_DataMgr.GetOperator( opId );
												if( s.IsPrivate )
												{
													szActionName = "Coach joined chat";
													szActionText=op.OperatorLogin+" joined chat: "+ch.ChatName+" as a coach";
												}
												else
												{
													szActionName = "Operator joined chat";
													szActionText=op.OperatorLogin+" joined chat: "+ch.ChatName;
												}
											}
											VelroRenNotifications eNotification =
												 ch.Private ?
												VelroRenNotifications.CoachJoinAnyOp :
												VelroRenNotifications.OperatorJoinAnyOp;
											
											NotifyOperator( eNotification , szActionName , szActionText , true );
										}
									}
									break;
								case SegmentAction.OperatorLeft:
									{	// notify everyone when someone leaves the chat
										if( s.OperatorID!=m_OperatorMe.OperatorID)
										{
											szActionName="Chat: "+ch.ChatName;
											// The coach or operator wording follows the segment's
											// IsPrivate flag.
											szActionText="Operator " +
												m_DataMgr.GetOperator(s.OperatorID).OperatorLogin +
												((s.IsPrivate)?" coach ":" operator ")+
												"has left the chat";
											NotifyOperator( ch.Private ?
												VelroRenNotifications.CoachLeftAnyOp :
												VelroRenNotifications.OperatorLeftAnyOp ,
												szActionName , szActionText , true );
										}
									}
									break;
							}
						}
					}
				}
			}
			// Unlock is called whether or not the lock was taken.
			cLock.Unlock();
		}

		/// <summary>
		/// Sets each site node's icon from Site.Validated in three trees. In the sites tree this
		/// runs only when there is exactly one root, and then only on that root's children.
		/// </summary>
		private void UpdateSiteNodeIcons()
		{
			if( 1 == this.m_tvSites.Nodes.Count )
				foreach( TreeNode child in this.m_tvSites.Nodes[0].Nodes )
				{
					if( child.Tag is Site )
					{
						Site s = (Site)child.Tag;
						child.ImageIndex = child.SelectedImageIndex = s.Validated ? (int)TvImage.SITE_VALID : (int)TvImage.SITE_INVALID;
					}
				}
			this.m_tvSites.Invalidate();
			
			foreach( TreeNode child in this.m_tvOperators.Nodes )
			{
				if( child.Tag is Site )
				{
					Site s = (Site)child.Tag;
					child.ImageIndex = child.SelectedImageIndex = s.Validated ? (int)TvImage.SITE_VALID : (int)TvImage.SITE_INVALID;
				}
			}
			this.m_tvChats.Invalidate();
			
			foreach( TreeNode child in this.m_tvChats.Nodes )
			{
				// Every root node of the chats tree is treated as a site node here.
				Site s = child.Tag as Site;
				child.ImageIndex = child.SelectedImageIndex = s.Validated ? (int)TvImage.SITE_VALID : (int)TvImage.SITE_INVALID;
			}
			this.m_tvChats.Invalidate();
		}

		/// <summary>
		/// Builds a detached node for a chat; callers insert it. Example: an unaccepted chat named
		/// Help gets the text "  Help" and the new-chat icon. The transfer icon overrides the
		/// accepted icon, which overrides the new-chat icon. The chat keeps a back-reference to its
		/// node through ChatNode.
		/// </summary>
		private TreeNode CreateChatNode( GuiChat chat )
		{
			TreeNode tn = null;
			string sChatName;
			if( chat.BeenAccepted )
				sChatName = chat.ChatName + "  " + this.FormatOperatorNamesInChat( chat.ParticipatingOperatorsIDs );
			else
				sChatName = "  "+chat.ChatName;
			int imageIndex = chat.CurrentlyTransferring?IMG16_XFR_CHAT:(chat.BeenAccepted?IMG_CHAT:IMG_NEW_CHAT);
			tn = new TreeNode( sChatName , imageIndex , imageIndex );
			tn.Tag = chat;
			chat.ChatNode = tn;
			return tn;
		}

		/// <summary>
		/// Adds or refreshes this operator's node under every site and queue the operator is
		/// authorised for. Throws ArgumentException for a null operator.
		/// </summary>
		private void UpdateOperatorOnChatTV( GuiOperator op )
		{
			if( null == op )
				throw new System.ArgumentException( "null == op" );

			const string szFuncName = "frmMain.UpdateOperatorOnChatTV()";
			bool bForceUnlock = true;
			bool bSuppressTimeoutException = true;
			bool bMTA = false;
			int nTimeout = LOCK_TIMEOUT;

			FullLock cLock=new FullLock( szFuncName,
					bForceUnlock,
					bSuppressTimeoutException,
					bMTA,
					nTimeout,
					m_tvChats ); 
			if( cLock.IsLocked )
			{
				foreach( TreeNode tnSite in this.m_tvChats.Nodes )
				{
					if( tnSite.Tag is Site )
					{	// new way - for each site if they exist
						Site site = (Site)tnSite.Tag;
						if( op.AuthorizedSiteIDs.Contains( site.SiteID ) )
						{
							foreach( TreeNode tnChatQ in tnSite.Nodes)
							{	// check each first level child of the Sites (chatqueue)
								ChatQueue q = tnChatQ.Tag as ChatQueue;
								if( null != q && op.AuthorizedQueueIDs.Contains( q.QueueID ) )
								{	// is operator listed in queue, if so update
									TreeNode tnOp = null;
									// There is no break, so when several children match the last
									// one is used.
									foreach( TreeNode node in tnChatQ.Nodes )
									{
										GuiOperator nodeOperator = node.Tag as GuiOperator;
										if( null != nodeOperator && nodeOperator.OperatorID==op.OperatorID )
											tnOp=node;
									}
									int imageIndex = OperatorImageIndex(
										OperatorImage.CHAT_TV ,
										op , site.SiteID, q.QueueID );
									// Leading spaces set the operator name apart: two for an
									// account admin, one for a site admin of this site, none
									// otherwise.
									string operatorName;
									if(op.IsAccountAdmin)
										operatorName = "  "+op.NameAndAvailability;
									else if( op.IsSiteAdmin( site.SiteID ) )
										operatorName = " "+op.NameAndAvailability;
									else
										operatorName = op.NameAndAvailability;
									if( null == tnOp )
									{	// not already in the TreeView so create and insert
										tnOp = new TreeNode( operatorName , imageIndex , imageIndex );
										tnOp.Tag = op;
										tnChatQ.Nodes.Add( tnOp );
									} else {
										// operator may have made themsleves un and then available again
										if( tnOp.ImageIndex != imageIndex )
										{
											tnOp.ImageIndex = imageIndex;
											tnOp.SelectedImageIndex = imageIndex;
										}
										if( tnOp.Text != operatorName )
											tnOp.Text = operatorName;
									}
								}
							}
						}
					}
				}
			}
			cLock.Unlock();
		}

		/// <summary>
		/// A root node tagged with this operator is removed whole; otherwise the root's direct
		/// children are checked. Matches are collected first and removed after the walk.
		/// </summary>
		private void RemoveOperatorFromOperatorsTV( GuiOperator op )
		{
			if( null == op ) throw new System.ArgumentException( "null == op" );

			const string szFuncName = "frmMain.RemoveOperatorFromOperatorsTV()";
			bool bForceUnlock = true;
			bool bSuppressTimeoutException = true;
			bool bMTA = false;
			int nTimeout = LOCK_TIMEOUT;

			FullLock cLock=new FullLock( szFuncName,
					bForceUnlock,
					bSuppressTimeoutException,
					bMTA,
					nTimeout,
					m_tvOperators );
			if( cLock.IsLocked )
			{
				ArrayList toRemove = new ArrayList(); 
				foreach( TreeNode tnSite in this.m_tvOperators.Nodes )
				{
					if( tnSite.Tag is GuiOperator && tnSite.Tag == op )
						toRemove.Add( tnSite );
					else
						foreach( TreeNode tn in tnSite.Nodes )
							if (tn.Tag == op)
								toRemove.Add(tn);	// can,t delete while in the enumeration therefore the arraylist
				}
				foreach( TreeNode tn in toRemove ) tn.Remove();
			}
			cLock.Unlock();
		}

		/// <summary>
		/// Removes this operator's node from each queue in every site; at most one node per queue
		/// is collected.
		/// </summary>
		private void RemoveOperatorFromChatTV( GuiOperator op )
		{
			if( null == op ) throw new System.ArgumentException( "null == op" );

			const string szFuncName = "frmMain.RemoveOperatorFromChatTV()";
			bool bForceUnlock = true;
			bool bSuppressTimeoutException = true;
			bool bMTA = false;
			int nTimeout = LOCK_TIMEOUT;

			FullLock cLock=new FullLock( szFuncName,
					bForceUnlock,
					bSuppressTimeoutException,
					bMTA,
					nTimeout,
					m_tvChats ); 
			if( cLock.IsLocked )
			{
				ArrayList toRemove = new ArrayList(); 
				foreach( TreeNode tnSite in this.m_tvChats.Nodes )
				{
					if( tnSite.Tag is Site )
					{
						foreach( TreeNode tnChatQueue in tnSite.Nodes)
						{	// check each first level child of the Sites (chatqueue)
							if( tnChatQueue.Tag is ChatQueue )
							{	// is operator listed in queue, if so remove
								foreach( TreeNode tn2 in tnChatQueue.Nodes )
								{
									if( tn2.Tag is GuiOperator && tn2.Tag==op  )
									{
										toRemove.Add(tn2);
										break;
									}
								}
							}
						}
					}
				}
				foreach( TreeNode tn in toRemove ) tn.Remove();
			}
			cLock.Unlock();
		}

		/// <summary>
		/// Matches by ChatID at two depths: directly under the queue for unowned chats, and under
		/// operator nodes for owned ones. Returns null when neither depth matches.
		/// </summary>
		private static TreeNode FindChatNodeInQueue( TreeNode tnChatQueue , GuiChat chat )
		{
			foreach( TreeNode tn2 in tnChatQueue.Nodes )
			{
				if( tn2.Tag is GuiChat && ((GuiChat)tn2.Tag).ChatID==chat.ChatID )
					return tn2;
				if( tn2.Tag is GuiOperator )
				{
					foreach( TreeNode tn3 in tn2.Nodes )
						if( tn3.Tag is GuiChat && ((GuiChat)tn3.Tag).ChatID==chat.ChatID )
							return tn3;
				}
			}
			return null;
		}

		/// <summary>
		/// Searches every site and queue, not only the chat's own, and returns the detached node so
		/// callers can reinsert it. Returns null when nothing is found or the lock is not taken.
		/// </summary>
		private TreeNode RemoveChatFromChatTV( GuiChat chat )
		{
			TreeNode tn=null;

			const string szFuncName = "frmMain.RemoveChatFromChatTV()";
			bool bForceUnlock = true;
			bool bSuppressTimeoutException = true;
			bool bMTA = false;
			int nTimeout = LOCK_TIMEOUT;

			FullLock cLock=new FullLock( szFuncName,
					bForceUnlock,
					bSuppressTimeoutException,
					bMTA,
					nTimeout,
					m_tvChats,
					m_tpChat,
					m_ChatCtrl ); 
			if( cLock.IsLocked )
			{
				foreach( TreeNode tnSite in this.m_tvChats.Nodes )
				{
					if( tnSite.Tag is Site )
					{
						foreach( TreeNode tnChatQueue in tnSite.Nodes)
						{	// check each first level child of the Sites (chatqueue)
							if( tnChatQueue.Tag is ChatQueue )
							{
								tn = FindChatNodeInQueue( tnChatQueue , chat );
								if( null != tn ) break;
							}
						}
					}
					if( null != tn ) break;
				}
				if( null != tn )
				{
					// The chat tab is emptied when the removed chat is the one displayed or the
					// node is the current selection.
					if( chat == m_ChatCtrl.Chat || m_tvChats.SelectedNode == tn )
					{
						m_tpChat.Text = "Chat:";
						m_ChatCtrl.Chat = null;
					}
					tn.Remove();
					Trace.WriteLine("Removed chat '"+chat.ChatName+"' from tree view");
				}
				else
					Trace.WriteLine("Unable to find chat '"+chat.ChatName+"' to remove from tree view");
			}
			cLock.Unlock();

			return tn;
		}
		/// <summary>
		/// Unlike RemoveChatFromChatTV, this looks only under the chat's own site and queue.
		/// </summary>
		private TreeNode FindChatTreeNode( GuiChat chat )
		{
			TreeNode tn = null;

			const string szFuncName = "frmMain.FindChatTreeNode()";
			bool bForceUnlock = true;
			bool bSuppressTimeoutException = true;
			bool bMTA = false;
			int nTimeout = LOCK_TIMEOUT;

			FullLock cLock=new FullLock( szFuncName,
					bForceUnlock,
					bSuppressTimeoutException,
					bMTA,
					nTimeout,
					m_tvChats ); 
			if( cLock.IsLocked )
			{
				foreach( TreeNode tnSite in this.m_tvChats.Nodes )
				{
					if( tnSite.Tag is Site && ((Site)tnSite.Tag).SiteID==chat.SiteID )
					{
						foreach( TreeNode tnChatQueue in tnSite.Nodes)
						{	// check each first level child of the Sites (chatqueue)
							if( tnChatQueue.Tag is ChatQueue && ((ChatQueue)tnChatQueue.Tag).QueueID==chat.QueueID)
							{
								tn = FindChatNodeInQueue( tnChatQueue , chat );
								if( null != tn ) break;
							}
						}
					}
					if( null != tn ) break;
				}
			}
			cLock.Unlock();

			return tn;
		}
		/// <summary>
		/// Puts the node under the queue matching the chat's site and queue: directly when unowned,
		/// otherwise under the owner's operator node. When no such node exists the chat is not
		/// inserted, but it is still selected or expanded and returned. Selecting takes precedence
		/// over expanding, and selecting also raises a notice whose text depends on the reason.
		/// </summary>
		private TreeNode InsertChatNodeInChatsTV( TreeNode tnChat , bool bExpand , bool bSelect ,
			ReasonForInsert reason )
		{
			GuiChat chat = tnChat.Tag as GuiChat;
			bool bInserted = false;
			foreach( TreeNode tnSite in this.m_tvChats.Nodes )
			{
				if( tnSite.Tag is Site && ((Site)tnSite.Tag).SiteID==chat.SiteID )
				{
					foreach( TreeNode tnChatQueue in tnSite.Nodes)
					{
						if( tnChatQueue.Tag is ChatQueue && ((ChatQueue)tnChatQueue.Tag).QueueID==chat.QueueID)
						{
							if( null == chat.ChatOwner )
							{
								tnChatQueue.Nodes.Add( tnChat );
								bInserted = true;
							}
							else
							{
								foreach( TreeNode tn2 in tnChatQueue.Nodes )
									if( tn2.Tag is GuiOperator && (GuiOperator)tn2.Tag==chat.ChatOwner )
								{
									tn2.Nodes.Add( tnChat );
									bInserted = true;
									break;
								}
							}
						}
						if( bInserted ) break;
					}
				}
				if( bInserted ) break;
			}
			if( null != tnChat )
			if( bSelect )
			{
				m_tvChats.SelectedNode = tnChat;
				string szDesc=null;
				string szAction=null;
				if( ReasonForInsert.NewChat == reason )
				{
					szAction="New Chat";
					szDesc="Chat '"+chat.ChatName+"' is waiting to be accepted";
				}
				else if( ReasonForInsert.ChatAccepted == reason &&
						chat.ChatOwner != this.m_OperatorMe )
				{
					szAction="Chat Accepted";
					szDesc="Chat '"+chat.ChatName+"' was accepted by operator "+chat.ChatOwner.OperatorLogin;
				}
				else if( ReasonForInsert.TransferAccepted==reason )
				{
					// no need to display a notification since one showed when they
					// accepted the original xfr request
				}
				else if( ReasonForInsert.Unknown == reason)
				{
					Trace.WriteLine("Moved chat tree node for an unknown reason");
				}
				NotifyOperator( VelroRenNotifications.ChatSegment,
						szAction , szDesc , true );
			}
			else if( bExpand )
				tnChat.Expand();
			return tnChat;
		}

	}
}
