/*
 * Builds the metadata key-value pairs applied to a produced document, choosing keys by the
 * metadata document's level. A null metadata document yields null; otherwise the dictionary holds
 * DocumentControlLogID plus the reference under a key chosen by level, and Policy and Risk levels
 * also add the parent product version's product code.
 */
namespace Jalnetor.Framework.DPService
{
	using System.Collections.Generic;
	using Jalnetor.Framework.Logging;
	using Jalnetor.Metadata.Data;
	using Jalnetor.Framework.Common;
	using Jalnetor.Framework.Metadata;
	using Jalnetor.Metadata.BusinessComponent;

	/// <summary>
	/// Jalnetor DMS Metadata service class.
	/// </summary>
	public class XIAPDMSMetadataService : IDMSMetadataService
	{
		#region Methods
		#region GetMetadata
		/// <summary>
		/// Retrieves Metadata to be applied for Documents
		/// </summary>
		/// <param name="document">IDocumentData</param>
		/// <param name="documentControlLog">IDocumentControlLog</param>
		/// <param name="metadataDocument">IMetadataDocument</param>
		/// <param name="reference">Reference</param>
		/// <param name="detailReference">Detail Reference</param>
		/// <returns>Metadata collection</returns>
		public Dictionary<string, object> GetMetadata(IDocumentData document,
																				IDocumentControlLogData documentControlLog,
																				IMetadataDocument metadataDocument,
																				string reference,
																				string detailReference)
		{
			Dictionary<string, object> metadata = new Dictionary<string, object>();

			if (metadataDocument == null)
			{
				// Null rather than an empty dictionary, so callers can tell that no metadata
				// document exists.
				return null;
			}
			else
			{
				// documentControlLog is only read after metadataDocument is known to be non-null,
				// and must itself be non-null here.
				long documentControlLogID = documentControlLog.DocumentControlLogID;

				metadata.Add("DocumentControlLogID", documentControlLogID);

				if (metadataDocument.DocumentLevel == (int)DocumentLevel.Header)
				{
					metadata.Add("HeaderReference", reference);
				}
				else if (metadataDocument.DocumentLevel == (int)DocumentLevel.Policy || metadataDocument.DocumentLevel == (int)DocumentLevel.Risk)
				{
					string productCode;
					using (MetadataEntities me = MetadataEntitiesFactory.GetMetadataEntities())
					{
						// The casts throw unless metadataDocument is a ProductDocument whose
						// Parent is a ProductVersion.
						productCode = ((ProductVersion)((ProductDocument)metadataDocument).Parent).ProductCode;
					}

					metadata.Add("ClaimReference", reference);

					if (metadataDocument.DocumentLevel == (int)DocumentLevel.Risk)
					{
						// Risk level thus yields four entries (ID, ClaimReference,
						// ClaimDetailReference, ProductCode), while Policy yields three.
						metadata.Add("ClaimDetailReference", detailReference);
					}

					metadata.Add("ProductCode", productCode);
				}
				else if (metadataDocument.DocumentLevel == (int)DocumentLevel.AllocationGroup)
				{
					metadata.Add("AllocationGroupReference", reference);
				}
				else if (metadataDocument.DocumentLevel == (int)DocumentLevel.Journal)
				{
					metadata.Add("JournalReference", reference);
				}
				else if (metadataDocument.DocumentLevel == (int)DocumentLevel.Name)
				{
					metadata.Add("NameReference", reference);
					metadata.Add("NameUsageTypeCode", detailReference);
				}
			}

			// A level matching no branch returns a dictionary holding only DocumentControlLogID.
			return metadata;
		}
		#endregion
		#endregion
	}
}
