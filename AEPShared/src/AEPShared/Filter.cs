/*
 * Decides whether an Outlook mail, reached through either the Outlook object model or the
 * Redemption RDO wrappers, and its attachments match a set of user criteria. Each text criterion
 * is a pattern of AND groups made of OR terms, matched case-insensitively as substrings; the DNC
 * criteria invert the test. IsValidMail checks the sender, recipients, subject and header, and
 * IsValidAttachment checks visibility, size and file name. Exceptions go to ErrorLog and the check
 * then reports no match. The size test reads the shared Options singleton to choose between the
 * displayed size and the real data length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Exception = System.Exception;

namespace AEPShared {
	public class Filter {

		/// <summary>
		/// Each text criterion defaults to empty, which IsValidProperty treats as matching
		/// anything.
		/// </summary>
		public string Sender { get; set; } = "";
		public string Address { get; set; } = "";
		public string Subject { get; set; } = "";
		public string Filename { get; set; } = "";
		public string RecipientName { get; set; } = "";
		public string RecipientAddress { get; set; } = "";
		public string MessageHeader { get; set; } = "";
		/// <summary>
		/// DNC criteria use DoesNotContain. An AND group fails as soon as any of its OR terms
		/// occurs, and every group must pass, so the criterion fails if any single term occurs.
		/// </summary>
		public string SenderNameDNC { get; set; } = "";
		public string SenderAddressDNC { get; set; } = "";
		public string SubjectDNC { get; set; } = "";
		public string FilenameDNC { get; set; } = "";
		public string RecipientNameDNC { get; set; } = "";
		public string RecipientAddressDNC { get; set; } = "";
		public string MessageHeaderDNC { get; set; } = "";
		
		/// <summary>
		/// An Operator of None skips the size test before any option or size is read.
		/// </summary>
		public FileSizeFilter FileSize { get; set; } = new FileSizeFilter();

		/// <summary>
		/// When false, the whole pattern and each AND and OR term are trimmed before matching, so "
		/// ab " behaves like "ab".
		/// </summary>
		public bool EvaluateLeadingAndTrailingSpaces { get; set; }

		/// <summary>
		/// Each criterion starts valid when its text is empty. Mail properties are fetched only
		/// when a criterion in that group needs them, which avoids resolving SMTP addresses or
		/// headers needlessly. All twelve flags are ANDed together.
		/// </summary>
		public bool IsValidMail( MailItem mail ) {
			bool valid = false;

			try {
				bool senderNameValid = string.IsNullOrEmpty( Sender );
				bool senderAddressValid = string.IsNullOrEmpty( Address );
				bool senderNameDncValid = string.IsNullOrEmpty( SenderNameDNC );
				bool senderAddressDncValid = string.IsNullOrEmpty( SenderAddressDNC );

				// Once this block runs, all four flags are recomputed. Empty criteria stay true
				// because IsValidProperty returns true for an empty pattern.
				if ( !senderNameValid || !senderAddressValid || !senderNameDncValid || !senderAddressDncValid ) {
					string senderAddress = MailWrapper.GetSenderSMTPAddress( mail );
					senderNameValid = IsValidProperty( Sender, mail.SenderName, ComparisonOperators.Contains );
					senderAddressValid = IsValidProperty( Address, senderAddress, ComparisonOperators.Contains );
					senderNameDncValid = IsValidProperty( SenderNameDNC, mail.SenderName, ComparisonOperators.DoesNotContain );
					senderAddressDncValid = IsValidProperty( SenderAddressDNC, senderAddress, ComparisonOperators.DoesNotContain );
				}

				bool recipientNameValid = string.IsNullOrEmpty( RecipientName );
				bool recipientAddressValid = string.IsNullOrEmpty( RecipientAddress );
				bool recipientNameDncValid = string.IsNullOrEmpty( RecipientNameDNC );
				bool recipientAddressDncValid = string.IsNullOrEmpty( RecipientAddressDNC );
				if ( !recipientNameValid || !recipientAddressValid || !recipientNameDncValid || !recipientAddressDncValid ) {
					Recipients recipients = mail.Recipients;
					if ( recipients != null ) {
						// The Outlook collection is 1-based. Each flag is ORed across recipients,
						// so a criterion passes if any one recipient satisfies it. With
						// RecipientNameDNC "x" and recipients "x1" and "y", "y" makes it pass.
						// With no recipients, every non-empty recipient criterion stays false.
						for ( int i = 1; i <= recipients.Count; i++ ) {
							Recipient recipient = recipients[ i ];
							if ( recipient != null ) {
								string recipientAddress = MailWrapper.GetRecipientSMTPAddress( recipient );
								recipientNameValid |= IsValidProperty( RecipientName, recipient.Name, ComparisonOperators.Contains );
								recipientAddressValid |= IsValidProperty( RecipientAddress, recipientAddress, ComparisonOperators.Contains );
								recipientNameDncValid |= IsValidProperty( RecipientNameDNC, recipient.Name, ComparisonOperators.DoesNotContain );
								recipientAddressDncValid |= IsValidProperty( RecipientAddressDNC, recipientAddress, ComparisonOperators.DoesNotContain );
							}
						}
					}
				}

				// A null subject fails every non-empty subject criterion, the DNC one included,
				// because IsValidProperty rejects a null property.
				bool subjectValid = string.IsNullOrEmpty( Subject ) || IsValidProperty( Subject, mail.Subject, ComparisonOperators.Contains );
				bool subjectDncValid = string.IsNullOrEmpty( SubjectDNC ) || IsValidProperty( SubjectDNC, mail.Subject, ComparisonOperators.DoesNotContain );

				bool messageHeaderValid = string.IsNullOrEmpty( MessageHeader );
				bool messageHeaderDncValid = string.IsNullOrEmpty( MessageHeaderDNC );
				if ( !messageHeaderValid || !messageHeaderDncValid ) {
					// The header is fetched once and shared by both header criteria.
					string messageHeader = MailWrapper.GetOutlookMailHeader( mail );
					messageHeaderValid = IsValidProperty( MessageHeader, messageHeader, ComparisonOperators.Contains );
					messageHeaderDncValid = IsValidProperty( MessageHeaderDNC, messageHeader, ComparisonOperators.DoesNotContain );
				}

				valid = senderNameValid && senderNameDncValid && senderAddressValid && senderAddressDncValid
					&& recipientNameValid && recipientNameDncValid && recipientAddressValid && recipientAddressDncValid
					&& subjectValid && subjectDncValid
					&& messageHeaderValid && messageHeaderDncValid;
			} catch (Exception ex) {
				ErrorLog.Instance.Add( new ErrorLogItem( ex ) );
			}

			return valid;
		}

		/// <summary>
		/// Same logic as the MailItem overload, using the RDO sender, recipient and header lookups.
		/// </summary>
		public bool IsValidMail( RDOMail mail ) {
			bool valid = false;

			try {
				bool senderNameValid = string.IsNullOrEmpty( Sender );
				bool senderAddressValid = string.IsNullOrEmpty( Address );
				bool senderNameDncValid = string.IsNullOrEmpty( SenderNameDNC );
				bool senderAddressDncValid = string.IsNullOrEmpty( SenderAddressDNC );

				if ( !senderNameValid || !senderAddressValid || !senderNameDncValid || !senderAddressDncValid ) {
					string senderAddress = MailWrapper.GetSenderSMTPAddress( mail );
					senderNameValid = IsValidProperty( Sender, mail.SenderName, ComparisonOperators.Contains );
					senderAddressValid = IsValidProperty( Address, senderAddress, ComparisonOperators.Contains );
					senderNameDncValid = IsValidProperty( SenderNameDNC, mail.SenderName, ComparisonOperators.DoesNotContain );
					senderAddressDncValid = IsValidProperty( SenderAddressDNC, senderAddress, ComparisonOperators.DoesNotContain );
				}

				bool recipientNameValid = string.IsNullOrEmpty( RecipientName );
				bool recipientAddressValid = string.IsNullOrEmpty( RecipientAddress );
				bool recipientNameDncValid = string.IsNullOrEmpty( RecipientNameDNC );
				bool recipientAddressDncValid = string.IsNullOrEmpty( RecipientAddressDNC );
				if ( !recipientNameValid || !recipientAddressValid || !recipientNameDncValid || !recipientAddressDncValid ) {
					RDORecipients recipients = mail.Recipients;
					if ( recipients != null ) {
						for ( int i = 1; i <= recipients.Count; i++ ) {
							RDORecipient recipient = recipients[ i ];
							if ( recipient != null ) {
								string recipientAddress = MailWrapper.GetRecipientSMTPAddress( recipient );
								recipientNameValid |= IsValidProperty( RecipientName, recipient.Name, ComparisonOperators.Contains );
								recipientAddressValid |= IsValidProperty( RecipientAddress, recipientAddress, ComparisonOperators.Contains );
								recipientNameDncValid |= IsValidProperty( RecipientNameDNC, recipient.Name, ComparisonOperators.DoesNotContain );
								recipientAddressDncValid |= IsValidProperty( RecipientAddressDNC, recipientAddress, ComparisonOperators.DoesNotContain );
							}
						}
					}
				}

				bool subjectValid = string.IsNullOrEmpty( Subject ) || IsValidProperty( Subject, mail.Subject, ComparisonOperators.Contains );
				bool subjectDncValid = string.IsNullOrEmpty( SubjectDNC ) || IsValidProperty( SubjectDNC, mail.Subject, ComparisonOperators.DoesNotContain );

				bool messageHeaderValid = string.IsNullOrEmpty( MessageHeader );
				bool messageHeaderDncValid = string.IsNullOrEmpty( MessageHeaderDNC );
				if ( !messageHeaderValid || !messageHeaderDncValid ) {
					string messageHeader = MailWrapper.GetRDOMailHeader( mail );
					messageHeaderValid = IsValidProperty( MessageHeader, messageHeader, ComparisonOperators.Contains );
					messageHeaderDncValid = IsValidProperty( MessageHeaderDNC, messageHeader, ComparisonOperators.DoesNotContain );
				}

				valid = senderNameValid && senderNameDncValid && senderAddressValid && senderAddressDncValid
					&& recipientNameValid && recipientNameDncValid && recipientAddressValid && recipientAddressDncValid
					&& subjectValid && subjectDncValid
					&& messageHeaderValid && messageHeaderDncValid;
			} catch (Exception ex) {
				ErrorLog.Instance.Add( new ErrorLogItem( ex ) );
			}

			return valid;
		}

		/// <summary>
		/// Evaluates one criterion against one property value. &lt;UND&gt; and &lt;ODER&gt; are
		/// rewritten to &lt;AND&gt; and &lt;OR&gt;, the text is split on &lt;AND&gt;, and every
		/// group must pass IsValidOrProperty. For example, "foo &lt;UND&gt; bar" becomes "foo " and
		/// " bar", trimmed to "foo" and "bar", and with Contains both must occur. The Replace and
		/// Split calls are case-sensitive, so "&lt;and&gt;" is matched as literal text.
		/// </summary>
		private bool IsValidProperty( string filterText, string propertyValue, ComparisonOperators comparisonOperator ) {
			if ( !EvaluateLeadingAndTrailingSpaces ) {
				filterText = filterText?.Trim();
			}

			// This check comes before the null test, so an empty or null filter passes even when
			// the property is null.
			if ( string.IsNullOrEmpty( filterText ) ) return true;
			// A non-empty pattern against a null value always fails, whatever the operator.
			if ( propertyValue == null ) return false;

			bool valid = true;

			filterText = filterText.Replace( "<UND>", "<AND>" );
			filterText = filterText.Replace( "<ODER>", "<OR>" );
			// Empty pieces are removed before trimming, so a whitespace-only piece survives and
			// becomes an empty string. A pattern of only "<AND>" yields no groups and passes.
			List<string> andParts = filterText.Split( new[] { "<AND>" }, StringSplitOptions.RemoveEmptyEntries ).ToList();
			if ( !EvaluateLeadingAndTrailingSpaces ) {
				andParts = andParts.Select( p => p.Trim() ).ToList();
			}
			foreach ( string andPart in andParts ) {
				if ( !IsValidOrProperty( andPart, propertyValue, comparisonOperator ) ) {
					valid = false;
					break;
				}
			}

			return valid;
		}

		/// <summary>
		/// Contains passes when any OR term occurs. DoesNotContain passes only when none occur.
		/// </summary>
		private bool IsValidOrProperty( string filterText, string propertyValue, ComparisonOperators comparisonOperator ) {
			bool valid;
			// An empty group yields no terms, so Contains gives false and DoesNotContain gives
			// true.
			List<string> orParts = filterText.Split( new[] { "<OR>" }, StringSplitOptions.RemoveEmptyEntries ).ToList();
			if ( !EvaluateLeadingAndTrailingSpaces ) {
				orParts = orParts.Select( p => p.Trim() ).ToList();
			}

			if ( comparisonOperator == ComparisonOperators.Contains ) {
				valid = false;
				foreach ( string orPart in orParts ) {
					// An empty term returns index 0, so it matches every value.
					if ( propertyValue.IndexOf( orPart, StringComparison.CurrentCultureIgnoreCase ) >= 0 ) {
						valid = true;
						break;
					}
				}
			} else {
				valid = true;
				foreach ( string orPart in orParts ) {
					if ( propertyValue.IndexOf( orPart, StringComparison.CurrentCultureIgnoreCase ) >= 0 ) {
						valid = false;
						break;
					}
				}
			}

			return valid;
		}

		/// <summary>
		/// Decides whether an attachment would appear to the user. It must be stored by value and
		/// be non-empty, and it must have no content id or a content id that the HTML body does not
		/// reference. With content id "img1" and a body holding "cid:img1", the attachment is
		/// treated as an inline image and is not visible.
		/// </summary>
		public static bool IsVisibleAttachment( MailItem mail, Attachment attachment ) {
			bool visible = false;
			if ( attachment != null && attachment.Size > 0 && attachment.Type == OlAttachmentType.olByValue ) { // attachment.Type == olByValue is not sufficient when embedded image was deleted. And using PropertyAccessor is slow. So only if necessary.
				// An attachment without a content id throws on the read, and counts as having none.
				object contentId = "";
				try { contentId = attachment.PropertyAccessor.GetProperty( "http://schemas.microsoft.com/mapi/proptag/0x3712001E" ); } catch ( Exception ) { }
				visible = string.IsNullOrWhiteSpace( contentId.ToString() ) || !mail.HTMLBody.Contains( "cid:" + contentId );
			}
			return visible;
		}

		/// <summary>
		/// A null attachment yields allowNull. Otherwise the checks short-circuit left to right, so
		/// later checks and their calls are skipped once one fails. An empty Filename or
		/// FilenameDNC passes.
		/// </summary>
		public bool IsValidAttachment( MailItem mail, Attachment attachment, bool allowNull = false ) {
			bool valid = (attachment == null) && allowNull;

			try {
				if ( attachment != null ) {
					valid = IsVisibleAttachment( mail, attachment )
						&& IsValidAttachmentSize( attachment, null )
						&& IsValidProperty( Filename, attachment.FileName, ComparisonOperators.Contains )
						&& IsValidProperty( FilenameDNC, attachment.FileName, ComparisonOperators.DoesNotContain );
				}
			} catch (Exception ex) {
				ErrorLog.Instance.Add( new ErrorLogItem( ex ) );
			}

			return valid;
		}

		/// <summary>
		/// The RDO overload uses the Hidden flag in place of the content id test.
		/// </summary>
		public bool IsValidAttachment( RDOAttachment attachment, bool allowNull = false ) {
			bool valid = (attachment == null) && allowNull;

			try {
				if ( attachment != null ) {
					valid = !attachment.Hidden
							&& IsValidAttachmentSize( null, attachment )
							&& IsValidProperty( Filename, attachment.FileName, ComparisonOperators.Contains )
							&& IsValidProperty( FilenameDNC, attachment.FileName, ComparisonOperators.DoesNotContain );
				}
			} catch (Exception ex) {
				ErrorLog.Instance.Add( new ErrorLogItem( ex ) );
			}

			return valid;
		}

		/// <summary>
		/// Callers pass exactly one non-null attachment, and the Outlook one is used when present.
		/// </summary>
		private bool IsValidAttachmentSize( Attachment attachmentO, RDOAttachment attachmentRDO ) {
			// Between is exclusive at both ends: with bounds of 1000 and 2000 bytes, sizes 1000
			// and 2000 fail and 1500 passes.
			bool IsValidSize(int sizeInBytes) {
				switch(FileSize.Operator) {
					case FileSizeFilter.ComparisonOperators.None:
						return true;
					case FileSizeFilter.ComparisonOperators.LowerThan:
						return sizeInBytes < FileSize.Value1.GetFileSizeInBytes();
					case FileSizeFilter.ComparisonOperators.GreaterThan:
						return sizeInBytes > FileSize.Value1.GetFileSizeInBytes();
					case FileSizeFilter.ComparisonOperators.Between:
						return sizeInBytes > FileSize.Value1.GetFileSizeInBytes() && sizeInBytes < FileSize.Value2.GetFileSizeInBytes();
				}

				// Any operator value not listed above passes.
				return true;
			}

			if ( FileSize.Operator == FileSizeFilter.ComparisonOperators.None ) return true;

			try {
				// The Displayed setting uses the size Outlook reports. Otherwise the real data
				// length is used.
				if ( Options.Instance.Filter.SizeType == OptionsFilter.SizeTypes.Displayed ) {
					int size = (attachmentO != null) ? attachmentO.Size : attachmentRDO.Size;
					return IsValidSize( size );
				} else {
					if ( attachmentO != null ) {
						int size = attachmentO.Size;
						try {
							// If this read throws or returns null, the reported Size is kept, and
							// a thrown error is logged but does not fail the test.
							dynamic attachmentData = attachmentO.PropertyAccessor.GetProperty( "http://schemas.microsoft.com/mapi/proptag/0x37010102" );
							if ( attachmentData != null ) {
								size = attachmentData.Length;
							}
						} catch (Exception ex) {
							ErrorLog.Instance.Add( new ErrorLogItem( ex ) );
						}
						return IsValidSize( size );
					} else {
						// RDO supplies the data size directly through FileSize.
						return IsValidSize( attachmentRDO.FileSize );
					}
				}
			} catch ( Exception ex ) {
				ErrorLog.Instance.Add( new ErrorLogItem( ex ) );
			}

			// Reached only after an exception, so a size that cannot be read fails the filter.
			return false;
		}

		/// <summary>
		/// Chooses whether a substring hit means pass (Contains) or fail (DoesNotContain).
		/// </summary>
		private enum ComparisonOperators {
			Contains = 0,
			DoesNotContain = 1
		}
	}
}
