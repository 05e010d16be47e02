/*
 * Holds descriptions of devices and products and merges an incoming copy into a stored one.
 * DeviceInfo and ProductData are paired by Equals, which checks name and pid or name alone. The
 * detailed compare methods report whether the remaining fields differ, and the matching replace
 * methods copy the incoming values over the stored ones. List fields are merged by key: edition
 * id, SKU id, manifest name or sub-product name. LanguageInfo holds a word-to-translation
 * dictionary that copies made with its second constructor share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GalnoTra
{
	public struct BitmapState
	{
		/// <summary>
		/// True only when all five strings are null, as in a default BitmapState such as the one
		/// left in a ProductData built with the PNG constructor.
		/// </summary>
		public bool isNull()
		{
			return (pSBMN == null && pSBMO == null && pSBMD == null && pSBMDS == null && pSBMM == null) ? true : false;
		}
		public String pSBMN;
		public String pSBMO;
		public String pSBMD;
		public String pSBMDS;
		public String pSBMM;
	}

	public struct PNGState
	{
		/// <summary>
		/// A default PNGState, as left in a ProductData built with the bitmap constructor, gives
		/// true.
		/// </summary>
		public bool isNull()
		{
			return (pSPNGN == null) ? true : false;
		}
		public String pSPNGN;
	}

	public struct SubProduct
	{
		/// <summary>
		/// Only pSPNGN is checked, so a sub-product with a name and caption but no pSPNGN still
		/// reports true.
		/// </summary>
		public bool isNull()
		{	
			return (pSPNGN == null) ? true : false;
		}
		public String pSPNGN;
		public String pName;
		public String pCaption;
	};

	public struct ExternalManifest
	{
		public String m_pManifestName;
		public List<String> m_pFileNames;
		/// <summary>
		/// The list is created on the first call, so a manifest that never had a file added keeps a
		/// null m_pFileNames.
		/// </summary>
		public void setFileNames(String mFileName)
		{
			if(m_pFileNames == null)
				m_pFileNames = new List<String>();
			m_pFileNames.Add(mFileName);
		}
	};

	class DeviceInfo {
		/// <summary>
		/// All three lists start empty, so the compare and replace methods can read Count without a
		/// null check.
		/// </summary>
		public DeviceInfo() {
			m_pName = "";
			m_pPid  = "";
			m_pHomeDir = "";
			m_pIsAutoInstall = "";
			m_pEditions = new List<Editions>();
			m_pSKUs = new List<SKUs>();
			m_pExtManifest = new List<ExternalManifest>();
		}

		public void setName(String pName){
			m_pName = pName;
		}

		public void setPid(String pPid){
			m_pPid = pPid;
		}

		public void setHomeDir(String pHomeDir){
			m_pHomeDir = pHomeDir;
		}

		public void setAutoInstall(String pIsAutoInstall){
			m_pIsAutoInstall = pIsAutoInstall;
		}

		/// <summary>
		/// Appends without checking for an existing id, so repeated calls can store duplicates;
		/// setSKUs and setExternalManifest behave the same way.
		/// </summary>
		public void setEditions(Editions pEditions){
			m_pEditions.Add(pEditions);
		}

		public void setSKUs(SKUs pSKUs){
			m_pSKUs.Add(pSKUs);
		}
		
		public void setExternalManifest(ExternalManifest pExtManifest){
			m_pExtManifest.Add(pExtManifest);
		}

		/// <summary>
		/// Order does not matter: each stored edition is looked up by pEditionId and its pMenuName
		/// must match. Both lists empty counts as equal, and different counts as unequal.
		/// </summary>
		public bool compareEditions(List<Editions> pEdition){
			if(m_pEditions.Count == 0 && pEdition.Count == 0)
				return true;

			if(m_pEditions.Count != pEdition.Count)
				return false;

			// mFlag tells whether the outer item found its id among the inner items; an item
			// with no id match makes the lists unequal.
			Boolean mFlag = true;
			foreach(Editions mEditions in m_pEditions) {
				foreach(Editions editions in pEdition) {
					mFlag = true;
					if(mEditions.pEditionId == editions.pEditionId) {
						if(mEditions.pMenuName != editions.pMenuName)
							return false;
						break;
					} else {
						mFlag = false;
					}
				}
				if(!mFlag)
					return false;
			}
			return mFlag;
		}

		/// <summary>
		/// Any edition that Except's default equality finds only in the incoming list is new. If a
		/// new one shares an id with a stored one, the list is rebuilt, otherwise the new ones are
		/// appended. An empty incoming list clears the stored one.
		/// </summary>
		public void replaceEditions(List<Editions> pEdition){
			if(pEdition.Count == 0) {
				m_pEditions.Clear();
				return;
			}

			List<Editions> mEditionDiff = new List<Editions>();
			mEditionDiff.AddRange(pEdition.Except(m_pEditions).ToArray());

			// Non-empty when some stored edition has the same id as a new incoming edition,
			// meaning that edition is a changed version rather than an addition.
			IEnumerable<Editions> result = m_pEditions.SelectMany(
			a => mEditionDiff, (a, b) => new { a, b })
				.Where(a => (a.a.pEditionId == a.b.pEditionId))
					.Select(a => a.a);
			
			if(result.Count() > 0){
				Boolean mFlag = false;
				mEditionDiff.Clear();
				foreach(Editions mEdition in m_pEditions) {
					mFlag = false;
					foreach(Editions edition in pEdition) {
						if(mEdition.pEditionId == edition.pEditionId) {
							mFlag = true;
							break;
						}
					}

					if(!mFlag)
						mEditionDiff.Add(mEdition);
				} 

				// The rebuilt order puts every incoming edition first, then the stored ones whose
				// id the incoming list lacks. An id present on both sides keeps only the incoming
				// version.
				m_pEditions.Clear();
				m_pEditions.AddRange(pEdition.Concat(mEditionDiff));
			}
			else
				m_pEditions.AddRange(mEditionDiff);
		}

		/// <summary>
		/// Same rule as compareEditions, keyed on pSKUId and checking pMenuName.
		/// </summary>
		public bool compareSKUs(List<SKUs> pSKU){

			if(m_pSKUs.Count == 0 && pSKU.Count == 0)
				return true;

			if(m_pSKUs.Count != pSKU.Count)
				return false;
			
			// An item with no matching pSKUId, or a differing menu name on a shared id,
			// makes the lists unequal.
			foreach(SKUs mSKUs in m_pSKUs) {
				if(!pSKU.Any(sku => sku.pSKUId == mSKUs.pSKUId))
					return false;
				foreach(SKUs sku in pSKU) {
					if(mSKUs.pSKUId == sku.pSKUId) {
						if(mSKUs.pMenuName != sku.pMenuName)
							return false;
						break;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Merges by pSKUId in the same way replaceEditions merges by pEditionId.
		/// </summary>
		public void replaceSKUs(List<SKUs> pSKUs){
			if(pSKUs.Count == 0) {
				m_pSKUs.Clear();
				return;
			}

			List<SKUs> mSKUDiff = new List<SKUs>();
			mSKUDiff.AddRange(pSKUs.Except(m_pSKUs).ToArray());
			
			IEnumerable<SKUs> result = m_pSKUs.SelectMany(
			a => mSKUDiff, (a, b) => new { a, b })
				.Where(a => (a.a.pSKUId == a.b.pSKUId))
					.Select(a => a.a);
			
			if(result.Count() > 0) {
				Boolean mFlag = false;
				mSKUDiff.Clear();
				foreach(SKUs mSKU in m_pSKUs) {
					mFlag = false;
					foreach(SKUs sku in pSKUs) {
						if(mSKU.pSKUId == sku.pSKUId) {
							mFlag = true;
							break;
						}
					}

					if(!mFlag)
						mSKUDiff.Add(mSKU);
				} 

				m_pSKUs.Clear();
				m_pSKUs.AddRange(pSKUs.Concat(mSKUDiff));
			}
			else
				m_pSKUs.AddRange(mSKUDiff);

		}

		/// <summary>
		/// mFlag becomes true only once a stored manifest finds a same-named incoming one. Equal,
		/// non-zero counts with no shared name return false.
		/// </summary>
		public bool compareExtManifest(List<ExternalManifest> pExtManifest){

			Boolean mFlag = false;

			if(m_pExtManifest.Count == 0 && pExtManifest.Count == 0)
				return true;

			if(m_pExtManifest.Count != pExtManifest.Count)
				return false;

			IEnumerable<ExternalManifest> differentNames = m_pExtManifest.SelectMany(
			a => pExtManifest, (a, b) => new { a, b })
                .Where(a => (a.a.m_pManifestName != a.b.m_pManifestName))
                    .Select(a => a.a);

			if(differentNames.Count() > m_pExtManifest.Count)
				return false;

			foreach(ExternalManifest mExtManifest in m_pExtManifest) {
				foreach(ExternalManifest extManifest in pExtManifest) {
					if(mExtManifest.m_pManifestName == extManifest.m_pManifestName) {
						mFlag = true;
						// File lists are compared as multisets, so order is ignored but counts
						// must agree.
						if(mExtManifest.m_pFileNames.Count != extManifest.m_pFileNames.Count) {
							return false;
						}
						
						// With equal counts, every file name must occur as often on both sides, so
						// {a,a} against {a,b} differs.
						IEnumerable<String> mDiff = mExtManifest.
							m_pFileNames.Where(a => mExtManifest.m_pFileNames.Count(b => b == a) != extManifest.m_pFileNames.Count(b => b == a));
						if(mDiff.Count() > 0) {
							return false;
						}
					}
				}
			}
			return mFlag;
		}

		public void replaceExtManifest(List<ExternalManifest> pExtManifest){
			if(pExtManifest.Count == 0) {
				m_pExtManifest.Clear();
				return;
			}
			
			List<ExternalManifest> mExtManifestDiff = new List<ExternalManifest>();
			// Except compares these structs field by field: the manifest name and the identity of
			// the file list object. A manifest holding a different list object with the same files
			// therefore counts as new.
			mExtManifestDiff.AddRange(pExtManifest.Except(m_pExtManifest).ToArray());

			IEnumerable<ExternalManifest> result = m_pExtManifest.SelectMany(
			a => mExtManifestDiff, (a, b) => new { a, b })
				.Where(a => (a.a.m_pManifestName == a.b.m_pManifestName))
					.Select(a => a.a);
			
			if(result.Count() > 0) {
				Boolean mFlag = false;
				mExtManifestDiff.Clear();
				foreach(ExternalManifest mExtManifest in m_pExtManifest) {
					mFlag = false;
					foreach(ExternalManifest extManifest in pExtManifest) {
						if(mExtManifest.m_pManifestName == extManifest.m_pManifestName) {
							mFlag = true;
							break;
						}
					}

					if(!mFlag)
						mExtManifestDiff.Add(mExtManifest);
				} 

				m_pExtManifest.Clear();
				m_pExtManifest.AddRange(pExtManifest.Concat(mExtManifestDiff));
			}
			else
				m_pExtManifest.AddRange(mExtManifestDiff);
		}

		/// <summary>
		/// Identity is name plus pid. Home dir, auto-install and the lists are left to
		/// detailedCompare.
		/// </summary>
		public override bool Equals(Object obj) {
			if(obj == null || this.GetType() != obj.GetType())
				return false;
			DeviceInfo mDeviceInfo = (DeviceInfo) obj;
			return (m_pName == mDeviceInfo.m_pName && m_pPid == mDeviceInfo.m_pPid) ? true : false;
		}

		/// <summary>
		/// All three list comparisons run before the strings are checked. Name and pid are not
		/// compared here, so callers pair records through Equals first.
		/// </summary>
		public bool detailedCompare(DeviceInfo pDevInfo){
			Boolean compareEditionResult = compareEditions(pDevInfo.m_pEditions);
			Boolean compareSkuResult = compareSKUs(pDevInfo.m_pSKUs);
			Boolean compareExtManifestResult = compareExtManifest(pDevInfo.m_pExtManifest);

			return ((m_pHomeDir == pDevInfo.m_pHomeDir) && 
					(m_pIsAutoInstall == pDevInfo.m_pIsAutoInstall) &&
					(compareSkuResult == true) && 
					(compareEditionResult == true) && 
					(compareExtManifestResult == true)) ?
			 		true : false;
		}

		/// <summary>
		/// Name and pid are kept, so the record still equals the same partners after the merge.
		/// </summary>
		public void replaceContent(DeviceInfo pDevInfo){

			replaceEditions(pDevInfo.m_pEditions);
			replaceSKUs(pDevInfo.m_pSKUs);
			replaceExtManifest(pDevInfo.m_pExtManifest);
			m_pHomeDir       = pDevInfo.m_pHomeDir;
			m_pIsAutoInstall = pDevInfo.m_pIsAutoInstall;

		}

		public String 			   m_pName = "";
		public String 			   m_pPid = "";
		public String 			   m_pHomeDir = "";
		public String 			   m_pIsAutoInstall = "";
		public List<Editions>      m_pEditions;
		public List<SKUs>          m_pSKUs;
		public List<ExternalManifest> m_pExtManifest;
	};

	class ProductData {
		public ProductData(String pName, String pCaption, String pNavigate, String pInactiveOpacity, BitmapState pBitmapState) {
			m_pName            = pName;
			m_pCaption         = pCaption;
			m_pNavigate        = pNavigate;
			m_pInactiveOpacity = pInactiveOpacity;
			m_pBitmapState     = pBitmapState;
			m_pSubProductList  = new List<SubProduct>();
		}

		/// <summary>
		/// Leaves m_pBitmapState at its default, whose isNull is true; the other constructor does
		/// the same for m_pPNGState.
		/// </summary>
		public ProductData(String pName, String pCaption, String pNavigate, String pInactiveOpacity, PNGState pPNGState) {
			m_pName            = pName;
			m_pCaption         = pCaption;
			m_pNavigate        = pNavigate;
			m_pInactiveOpacity = pInactiveOpacity;
			m_pPNGState        = pPNGState;

			m_pSubProductList  = new List<SubProduct>();
		}

		/// <summary>
		/// The caller's list is stored, not copied, so later merges through replaceSubProdContent
		/// change the caller's list too.
		/// </summary>
		public void setSubProductList(List<SubProduct> pSubProductList){
			m_pSubProductList = pSubProductList;
		}

		/// <summary>
		/// Identity is the name alone, so two products with different captions or images are still
		/// equal.
		/// </summary>
		public override bool Equals(Object obj) {
			if(obj == null || this.GetType() != obj.GetType())
				return false;
			ProductData mProductData = (ProductData) obj;
			return (m_pName == mProductData.m_pName) ? true : false;
		}

		/// <summary>
		/// Ignores the PNG state and sub-products, which have their own compare methods.
		/// </summary>
		public bool detailedBitmapCompare(ProductData pProdData){
			return ((m_pCaption == pProdData.m_pCaption) &&
					(m_pNavigate == pProdData.m_pNavigate) &&
					(m_pInactiveOpacity == pProdData.m_pInactiveOpacity) &&
					(m_pBitmapState.pSBMN == pProdData.m_pBitmapState.pSBMN) &&
					(m_pBitmapState.pSBMO == pProdData.m_pBitmapState.pSBMO) &&
					(m_pBitmapState.pSBMD == pProdData.m_pBitmapState.pSBMD) &&
					(m_pBitmapState.pSBMDS == pProdData.m_pBitmapState.pSBMDS) &&
					(m_pBitmapState.pSBMM == pProdData.m_pBitmapState.pSBMM)) ? true : false;
		}

		/// <summary>
		/// m_pBitmapState is a struct field, so assigning its members updates this object's own
		/// copy in place.
		/// </summary>
		public void replaceBitmapContent(ProductData pProdData){

			m_pCaption 		   = pProdData.m_pCaption;
			m_pNavigate        = pProdData.m_pNavigate;
			m_pInactiveOpacity = pProdData.m_pInactiveOpacity;

			m_pBitmapState.pSBMN  = pProdData.m_pBitmapState.pSBMN;
			m_pBitmapState.pSBMO  = pProdData.m_pBitmapState.pSBMO;
			m_pBitmapState.pSBMD  = pProdData.m_pBitmapState.pSBMD;
			m_pBitmapState.pSBMDS = pProdData.m_pBitmapState.pSBMDS;
			m_pBitmapState.pSBMM  = pProdData.m_pBitmapState.pSBMM;
		}

		public bool detailedSubProdCompare(List<SubProduct> pSubProdList){
			
			if(m_pSubProductList.Count == 0 && pSubProdList.Count == 0)
				return true;

			if(m_pSubProductList.Count != pSubProdList.Count)
				return false;

			// A sub-product with no name match on the other side makes the lists unequal.
			foreach(SubProduct mSubProduct in m_pSubProductList){
				if(!pSubProdList.Any(subProduct => subProduct.pName == mSubProduct.pName))
					return false;
				foreach(SubProduct subProduct in pSubProdList){
					if(mSubProduct.pName == subProduct.pName) {
						if(!(mSubProduct.pCaption == subProduct.pCaption &&
							 mSubProduct.pSPNGN == subProduct.pSPNGN))
							return false;
						break;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Example: stored [a/x], incoming [a/y, b] as name/caption. Field-wise struct equality
		/// makes both incoming items new, so the list is rebuilt as incoming first, and stored "a"
		/// is dropped because incoming has that name, giving [a/y, b].
		/// </summary>
		public void replaceSubProdContent(List<SubProduct> pSubProdList){
			if(pSubProdList.Count == 0) {
				m_pSubProductList.Clear();
				return;
			}
			
			// A stored list that starts empty simply takes every incoming sub-product.
			if(m_pSubProductList.Count == 0 && pSubProdList.Count > 0) {
				m_pSubProductList.AddRange(pSubProdList);
				return;
			}

			List<SubProduct> mSubProdDiff = new List<SubProduct>();
			mSubProdDiff.AddRange(pSubProdList.Except(m_pSubProductList).ToArray());

			// Every item of mSubProdDiff comes from pSubProdList, so pairing it with itself
			// matches by name. As a result subProd is non-empty exactly when mSubProdDiff is,
			// unlike the other replace methods, which pair against the stored list.
			IEnumerable<SubProduct> subProd = pSubProdList.SelectMany(
			a => mSubProdDiff, (a, b) => new { a, b })
				.Where(a => (a.a.pName == a.b.pName))
					.Select(a => a.a);
			
			if(subProd.Count() > 0) {
				Boolean mFlag = false;
				mSubProdDiff.Clear();
				foreach(SubProduct mSubProduct in m_pSubProductList) {
					mFlag = false;
					foreach(SubProduct subProduct in pSubProdList) {
						// Survivors are the existing sub-products whose name the incoming list
						// does not hold.
						if(mSubProduct.pName == subProduct.pName) {
							mFlag = true;
							break;
						}
					}

					if(!mFlag)
						mSubProdDiff.Add(mSubProduct);
				} 

				m_pSubProductList.Clear();
				m_pSubProductList.AddRange(pSubProdList.Concat(mSubProdDiff));
			}
			else
				m_pSubProductList.AddRange(mSubProdDiff);
		}

		/// <summary>
		/// Checks the same caption, navigate and opacity as the bitmap comparison, plus the single
		/// PNG name.
		/// </summary>
		public bool detailedPNGCompare(ProductData pProdData){
			return ((m_pCaption == pProdData.m_pCaption) &&
					(m_pNavigate == pProdData.m_pNavigate) &&
					(m_pInactiveOpacity == pProdData.m_pInactiveOpacity) &&
					(m_pPNGState.pSPNGN == pProdData.m_pPNGState.pSPNGN)) ? true : false;
		}

		/// <summary>
		/// Mirrors replaceBitmapContent but copies only pSPNGN from the image state.
		/// </summary>
		public void replacePNGContent(ProductData pProdData){
			m_pCaption 		   = pProdData.m_pCaption;
			m_pNavigate        = pProdData.m_pNavigate;
			m_pInactiveOpacity = pProdData.m_pInactiveOpacity;

			m_pPNGState.pSPNGN = pProdData.m_pPNGState.pSPNGN;
		}

		public String               m_pName = "";
		public String 				m_pCaption = "";
		public String 				m_pNavigate = "";
		public String               m_pInactiveOpacity = "";
		public BitmapState          m_pBitmapState;
		public PNGState             m_pPNGState;
		public List<SubProduct> 	m_pSubProductList;
	};

	class LanguageInfo {
		public LanguageInfo() {
			m_pLangs = new Dictionary<String,String>();
		}

		/// <summary>
		/// The dictionary is shared, not copied, so a word added through either object shows up in
		/// both. Only the language name differs.
		/// </summary>
		public LanguageInfo(LanguageInfo pLangInfo, String pLangType) {
			m_pLangs = pLangInfo.m_pLangs;
			m_pLanguage  = pLangType;
		}

		/// <summary>
		/// Dictionary.Add throws on a word that is already present or on a null word, so each word
		/// can be set once.
		/// </summary>
		public void setLangs(String pWord, String pTranslation) {
			m_pLangs.Add(pWord, pTranslation);
		}

		public Dictionary<String,String> m_pLangs;
		public String 			         m_pLanguage;
	}
}
