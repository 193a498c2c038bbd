using UnityEngine;
using TMPro;

#if UNITY_EMBED_TEST_FRAMEWORK
#endif

public class ItemIconUI : AssetPoolItem {
    public UnityEngine.UI.Image iconImg;
    public TextMeshProUGUI titleLbl;

    public void Init(ItemID itemTypeId) {
        titleLbl.text = itemTypeId.ToInfo().GetName();
    }

	public void Init(NaturalResourceID naturalResourceId) {
        titleLbl.text = naturalResourceId.ToInfo().GetName();
    }

	public void Init(ItemCreationSource itemCreationSource) {
		if (itemCreationSource is AnimalItemCreationSource) {
            titleLbl.text = ((AnimalItemCreationSource) itemCreationSource).animalId.ToName();
		} else if (itemCreationSource is ItemItemCreationSource) {
            titleLbl.text = ((ItemItemCreationSource)itemCreationSource).itemTypeId.ToName();
		}else if (itemCreationSource is NaturalResourceItemCreationSource) {
            titleLbl.text = ((NaturalResourceItemCreationSource)itemCreationSource).naturalResourceId.ToName();
		}else if (itemCreationSource is FloraItemCreationSource) {
            titleLbl.text = ((FloraItemCreationSource)itemCreationSource).floraId.ToName();
		} else if (itemCreationSource is FloraCategoryItemCreationSource) {
			titleLbl.text = Lexicon.GetName(((FloraCategoryItemCreationSource)itemCreationSource).category);
		} else if (itemCreationSource is FishItemCreationSource) {
            titleLbl.text = Lexicon.GetName(Game.MiscellaneousCategory.FISH);
		} else if (itemCreationSource is WaterItemCreationSource) {
			titleLbl.text = Lexicon.GetName(Game.MiscellaneousCategory.WATER_SOURCE);
		} else if (itemCreationSource is StructureItemCreationSource) {
			titleLbl.text = ((StructureItemCreationSource)itemCreationSource).structureId.ToName();
		}
	}
}
