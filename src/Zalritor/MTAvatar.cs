/*
 * Builds a character avatar either through CharacterGenerator or locally by enabling children of a
 * prefab that holds all parts. In editor mode Start waits for the generator, loads the config
 * saved in PlayerPrefs or a random female one, and OnGUI's arrow buttons change the character or
 * single elements, saving each new config and clearing usingLatestConfig. Update then waits for
 * generator.ConfigReady and either generates a fresh character or regenerates the current one,
 * playing the start or queued animation. Outside the editor, Start finds the car and net player,
 * uses a random config for bots or waits for the net player's config, then builds locally or
 * through the generator.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Zalritor
{
    public class MTAvatar : MonoBehaviour
    {
        /// <summary>
        /// Chooses createCharacterLocal over the generator outside the editor.
        /// </summary>
        public bool isDataLocal;

        private CharacterGenerator generator;
        /// <summary>
        /// True until the first character is built and again after ChangeCharacter; selects a fresh
        /// build instead of regenerating the existing one.
        /// </summary>
        private bool newCharacterRequested = true;
        private bool firstCharacter = true;
        public bool isEditor = true;
        public GameObject allFabs;
        GameObject allFabsObj;

        private GameObject character;
        /// <summary>
        /// Cleared whenever the config changes and set by Update once it has used it; also gates
        /// the editor buttons.
        /// </summary>
        private bool usingLatestConfig = false;
        /// <summary>
        /// Animation queued by ChangeElement and played after the next regeneration.
        /// </summary>
        private string nonLoopingAnimationToPlay = null;
        private const float fadeLength = 0.6f;
        private const int typeWidth = 80;
        private const int buttonWidth = 20;

        public Texture bgPanel;
        PlayerEntity car;
        mgNetPlayer netPlayer;
        Material[] _materials;
        public static string prefName = "MotorToonsAvatar";
        IEnumerator Start()
        {
            if (isEditor)
            {
                // Checked once per frame until the generator is ready.
                while (!CharacterGenerator.ReadyToUse)
                {
                    yield return 0;
                }
                if (PlayerPrefs.HasKey(prefName))
                    generator = CharacterGenerator.CreateWithConfig(PlayerPrefs.GetString(prefName));
                else
                    generator = CharacterGenerator.CreateWithRandomConfig("Female");
            }
            else
            {
                car = transform.root.GetComponent<PlayerEntity>();
                netPlayer = transform.root.GetComponent<mgNetPlayer>();
                if (netPlayer == null && car != null && car.player != null) netPlayer = car.player.netPlayer; // the car is not on the net player's object
                if (car != null && car.player != null && car.player.isBot)
                {
                    if(isDataLocal)
                        createCharacterLocal(mgNetPlayer.getRndAvatarConfig());
                    else
                        startCreateCharacter(mgNetPlayer.getRndAvatarConfig());
                }
                else if (netPlayer != null)
                {
                    // Polled every 0.3 s for as long as the net player's config is empty.
                    while(netPlayer.avatarConfig.Length==0)
                        yield return new WaitForSeconds(0.3f);
                    if(isDataLocal)
                        createCharacterLocal(netPlayer.avatarConfig);
                    else
                        startCreateCharacter(netPlayer.avatarConfig);
                }
            }

        }
        public void createCharacterLocal(string config)
        {
            // Only the client's own avatar config is saved to PlayerPrefs.
            if (netPlayer == Game.s.client.netPlayer)
            {
                PlayerPrefs.SetString(prefName, config);
            }
            // The parts prefab becomes a child with its local transform reset, so parts line up
            // with the avatar.
            allFabsObj = Instantiate(allFabs) as GameObject;
            allFabsObj.transform.parent = transform;
            allFabsObj.transform.localPosition = Vector3.zero;
            allFabsObj.transform.localRotation = Quaternion.identity;
            allFabsObj.transform.localScale = new Vector3(1, 1, 1);

            _materials = allFabsObj.GetComponent<MaterialPack>().materials;

            // The first entry names the root child, the rest come in pairs; with
            // "Body|hair|hair_short", root "Body" is enabled, then child "short" under it with the
            // material named "hair_short".
            string[] cats = config.Split('|');
            string rootName = cats[0];
            GameObject rootObj = allFabsObj.transform.Find(rootName).gameObject;
            rootObj.SetActive(true);
            int i = 1; //start at 1 to go past the characterName
            while (i < cats.Length)
            {
                string catName = cats[i++];
                string typeName = cats[i++];

                string[] catParts = typeName.Split('_'); //0=category 1=type

                string category = catParts[0];
                // The text after the underscore is the child name under the root.
                GameObject typeObj = rootObj.transform.Find(catParts[1]).gameObject;
                typeObj.SetActive(true);
                // Material is matched by the full type name; getMaterialNamed gives null if none
                // matches.
                typeObj.GetComponent<Renderer>().material = getMaterialNamed(typeName);

            }
        }
        Material getMaterialNamed(string matName)
        {
            // Linear search; the first material with that exact name wins.
            foreach (Material m in _materials)
            {
                if (m.name == matName)
                    return m;
            }
            return null;
        }
        public void startCreateCharacter(string config)
        {
            print("startCreateCharacter:" + config);
            StartCoroutine(createCharacter(config));
        }
        IEnumerator createCharacter(string config)
        {

            while (!CharacterGenerator.ReadyToUse)
            {
                yield return new WaitForSeconds(0.5f);
            }
            // A config of length 0 or 1 means none, so a random Female or Male one is made with
            // equal odds.
            if (config.Length > 1)
            {
                generator = CharacterGenerator.CreateWithConfig(config);
                // Attached to this object's parent, not to this object.
                generator.assignParent(transform.parent);//like other avatars
            }
            else
            {
                string catetoryName = "Female";
                if (UnityEngine.Random.value > 0.5f)
                    catetoryName = "Male";

                generator = CharacterGenerator.CreateWithRandomConfig(catetoryName);
                generator.assignParent(transform.parent);//like other avatars
            }
        }
        void playInitAnim()
        {
            string animToPlay = "idle1";
            // Outside the editor the avatar loops the driving animation instead of idle.
            if (!isEditor)
                animToPlay = "drive";
            character.GetComponent<Animation>().Play(animToPlay);
            character.GetComponent<Animation>()[animToPlay].wrapMode = WrapMode.Loop;
            print("LOOP:" + animToPlay);
        }

        void Update()
        {
            if (generator == null)
                return;
            if (usingLatestConfig)
            {
                return;
            }
            if (!generator.ConfigReady)
            {
                return;
            }
            // Set before generating so following frames do nothing until the config changes again.
            usingLatestConfig = true;

            if (newCharacterRequested)
            {
                Destroy(character);
                character = generator.Generate();
                playInitAnim();
                newCharacterRequested = false;
                if (isEditor)
                {
                    // Only the first editor character plays "walkin", on layer 1 and crossfaded,
                    // if that clip exists.
                    if (firstCharacter)
                    {
                        firstCharacter = false;
                        if (character.GetComponent<Animation>()["walkin"] != null)
                        {
                            character.GetComponent<Animation>()["walkin"].layer = 1;
                            character.GetComponent<Animation>().CrossFade("walkin", fadeLength);
                            character.GetComponent<Animation>()["walkin"].weight = 1;
                            character.GetComponent<SkinnedMeshRenderer>().updateWhenOffscreen = true;
                        }
                    }
                    return;
                }
            }
            else
            {
                // Regenerates onto the existing character object instead of replacing it.
                character = generator.Generate(character);
                if(nonLoopingAnimationToPlay!=null){
                    character.GetComponent<Animation>()[nonLoopingAnimationToPlay].layer = 1;
                    character.GetComponent<Animation>().CrossFade(nonLoopingAnimationToPlay, fadeLength);
                    nonLoopingAnimationToPlay = null;
                }
            }
        }

        void OnGUI()
        {
            if (!isEditor)
                return;
            if (generator == null)
                return;

            // Buttons stay disabled while a config loads or "walkin" is playing.
            GUI.enabled = (usingLatestConfig && !character.GetComponent<Animation>().IsPlaying("walkin"));

            Rect textButtonRect = new Rect(40, 60, 128, 500);


            GUI.Label(new Rect(0,0,bgPanel.width,bgPanel.height),bgPanel);

            GUILayout.BeginArea(textButtonRect);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("<", GUILayout.Width(buttonWidth)))
            {
                ChangeCharacter(false);
            }
            GUILayout.Box("Character", GUILayout.Width(typeWidth));
            if (GUILayout.Button(">", GUILayout.Width(buttonWidth)))
            {
                ChangeCharacter(true);
            }
            GUILayout.EndHorizontal();
            AddCategory("face", "Head",null);
            AddCategory("eyes", "Eyes",null);
            AddCategory("hair", "Hair",null);
            AddCategory("top", "Shirt","item_shirt");
            AddCategory("pants", "Pants","item_pants");
            AddCategory("shoes", "Shoes","item_boots");
            GUI.enabled = true;
            // While loading, progress 0.42 shows "Downloading 42%"; exactly 1 shows "Loading".
            if (!usingLatestConfig)
            {
                float progress = generator.CurrentConfigProgress;
                string labelText = "Loading";
                if (progress != 1)
                {
                    labelText = "Downloading " + ((int)(progress * 100)) + "%";
                }
                GUILayout.Box(labelText);
            }
            GUILayout.EndArea();

        }
        /// <summary>
        /// One row with previous and next buttons for a category.
        /// </summary>
        void AddCategory(string category, string displayName, string anim)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("<", GUILayout.Width(buttonWidth)))
            {
                ChangeElement(category, false, anim);
            }
            GUILayout.Box(displayName, GUILayout.Width(typeWidth));
            if (GUILayout.Button(">", GUILayout.Width(buttonWidth)))
            {
                ChangeElement(category, true, anim);
            }

            GUILayout.EndHorizontal();
        }

        void ChangeCharacter(bool next)
        {
            generator.ChangeCharacter(next);
            // Each change is saved right away, so the next Start reloads it.
            PlayerPrefs.SetString(prefName, generator.GetConfig());
            print(PlayerPrefs.GetString(prefName));
            usingLatestConfig = false;
            // Makes Update build a fresh character instead of regenerating.
            newCharacterRequested = true;
        }

        void ChangeElement(string catagory, bool next, string anim)
        {
            generator.ChangeElement(catagory, next);
            PlayerPrefs.SetString(prefName, generator.GetConfig());
            print(PlayerPrefs.GetString(prefName));
            usingLatestConfig = false;

            // Queues the category's animation unless it is already playing.
            if (!character.GetComponent<Animation>().IsPlaying(anim))
            {
                nonLoopingAnimationToPlay = anim;
            }

        }

    }
}
