/*
 * Switches groups of renderers, canvases and member objects on and off according to where the
 * player is. A section becomes active when a collider tagged Player enters its trigger, and
 * inactive when it leaves. After each change, the visible set becomes the union of the Sections
 * arrays of all active sections, tracked in the static AllActive and AllVisible lists, and
 * SetVisible toggles what each section owns. SectionTools fills those arrays from collider bounds,
 * and RefreshMe re-derives activity from bounds after the player body spawns or on Refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



namespace Oblerio {
	/// <summary>
	/// Секции, для контроля видимости указанных объектов
	/// </summary>
	public class Section :MonoBehaviour {
		
		public static Dictionary<int, Section> Index                            = new Dictionary<int, Section>();

		public static List<Section>     AllActive                               = new List<Section>();
		public static List<Section>     AllVisible                              = new List<Section>();
		
		/// <summary>
		/// Raised after the visibility update on every activate and deactivate, even when the state
		/// did not change.
		/// </summary>
		public event System.Action<Section> ActiveStateChanged;
		
		
		public bool                     AutoUpdateNearSesions                   = false;
		
		public Renderer[]               Renderers;
		public Section[]                Sections;
		public SectionMember[]          Members;
		public Canvas[]                 Canvases;
		
		[HideInInspector] public bool   Active                                  = false;
		[HideInInspector] public bool   Visible                                 = false;
		
		
		Player                          player;
		
		
		void Start() {
			// Requires a PlayerBodySpawn in the scene; the player reference, and with it
			// RefreshMe, comes only from its spawn callback.
			FindObjectOfType<PlayerBodySpawn>().OnSpawn(OnPlayerBodySpawn);
		}
		
		void OnPlayerBodySpawn(Player player) {
			this.player                     = player;
			
			StartCoroutine(RefreshMe());
		}
		
		void OnTriggerEnter(Collider other) {
			if( other.CompareTag("Player") ) {
				activate();
			}
		}
		void OnTriggerExit(Collider other) {
			if( other.CompareTag("Player") ) {
				deactivate();
			}
		}
		
		
		void activate() {
			Active                          = true;
			
			if( !AllActive.Contains(this) ) {
				AllActive.Add(this);
			}
			
			update_visibility();
			
			if( ActiveStateChanged!=null ) {
				ActiveStateChanged(this);
			}
		}
		
		void deactivate() {
			Active                          = false;
			
			if( AllActive.Contains(this) ) {
				AllActive.Remove(this);
			}

			update_visibility();
			
			if( ActiveStateChanged!=null ) {
				ActiveStateChanged(this);
			}
		}
		
		
		void update_visibility() {
			List<Section>   list            = new List<Section>();
			// A snapshot is needed because SetVisible(false) removes sections from AllVisible, and
			// changing a List while enumerating it throws.
			Section[]       old             = AllVisible.ToArray();
			
			// собираем sections
			foreach( var i in AllActive ) {
				// May hold duplicates and nulls when active sections share neighbours or have
				// empty slots; the loops below tolerate both, and an already visible entry is
				// skipped.
				list.AddRange(i.Sections);
			}
			
			foreach( var i in old ) {
				if( !list.Contains(i) ) {
					i.SetVisible(false);
				}
			}
			
			foreach( var i in list ) {
				if( i!=null && !i.Visible ) {
					i.SetVisible(true);
				}
			}
		}
		
		
		/// <summary>
		/// Keeps AllVisible free of duplicates, then applies the state to every owned renderer,
		/// canvas and member; destroyed Unity objects compare equal to null and are skipped.
		/// </summary>
		public void SetVisible(bool visible) {
			if( visible ) {
				if( !AllVisible.Contains(this) ) {
					AllVisible.Add(this);
				}
				
			} else if( AllVisible.Contains(this) ) {
				AllVisible.Remove(this);
			}
			
			this.Visible                    = visible;
			
			foreach( var i in Renderers ) {
				if( i!=null && i.gameObject!=null ) {
					i.enabled               = visible;
				}
			}
			
			foreach( var i in Canvases ) {
				if( i!=null ) {
					i.enabled               = visible;
				}
			}
			
			foreach( var i in Members ) {
				if( i!=null && i.gameObject!=null ) {
					if( visible ) {
						i.Active();
					} else {
						i.Deactive();
					}
				}
			}
		}
		
		
		
		
		/// <summary>
		/// Decides activity by axis-aligned bounds overlap between the player's collider and any of
		/// this section's colliders, instead of waiting for trigger events.
		/// </summary>
		IEnumerator RefreshMe() {
			Bounds      player_bounds       = player.GetComponent<Collider>().bounds;
			
			Collider[]  colliders           = GetComponents<Collider>();
			bool        intersects          = false;
			
			List<Section>   sections        = new List<Section>(Sections);
			
			// Adds the section to its own Sections so that activating it also makes it visible;
			// find_sections leaves it out.
			if( !sections.Contains(this) ) {
				sections.Add(this);
			}
			
			Sections                        = sections.ToArray();
			
			
			foreach( var collider in colliders) {
				intersects                  = intersects || collider.bounds.Intersects(player_bounds);
			}

			// A non-overlapping section is deactivated and hidden at once, while activation waits
			// 0.1 s. In a Refresh pass this puts every hide before any activation; otherwise a
			// later hide could switch off a section that an earlier activation had just shown.
			if( !intersects ) {
				deactivate();
				SetVisible(false);
			}
			
			yield return new WaitForSeconds(0.1f);

			if( intersects ) {
				activate();
			}
		}
		
		/// <summary>
		/// Reruns RefreshMe on every section in the scene; each section's player must already be
		/// set by a spawn, since RefreshMe reads its collider.
		/// </summary>
		public static void Refresh() {
			var     sections                = FindObjectsOfType<Section>();
			
			foreach( var i in sections ) {
				i.StartCoroutine(i.RefreshMe());
			}
		}
	}

	
	/// <summary>
	/// Член секции
	/// Указывает, что компонент будет активироваться при вхождении в секцию
	/// 
	/// Объект либо должен включаться/выключаться,
	/// Либо в компоненте должен быть закодирован способ работы
	/// через методы Active/Deactive
	/// </summary>
	[DisallowMultipleComponent]
	public class SectionMember :MonoBehaviour {
		public bool IgnoreSections          = false;
		public Section LinkToSection        = null;
		
		[HideInInspector] public bool IsActive     = true;
		
		
		/// <summary>
		/// Sets IsActive and runs the hook; subclasses override OnActive and OnDeactive to do
		/// something other than toggle the GameObject.
		/// </summary>
		public void Active() {
			IsActive                        = true;
			OnActive();
		}

		public void Deactive() {
			IsActive                        = false;
			OnDeactive();
		}
		
		
		
		protected virtual void OnActive() {
			gameObject.SetActive(true);
		}
		
		protected virtual void OnDeactive() {
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Редактор для разработки секций
	/// </summary>
	public class SectionTools {
		/// <summary>
		/// Collects scene objects once and refills each section's four arrays; Sections is rebuilt
		/// only for sections with AutoUpdateNearSesions set.
		/// </summary>
		public static void CalcSections() {
			Section[]           sections        = Object.FindObjectsOfType<Section>();
			
			Renderer[]          renders         = Object.FindObjectsOfType<Renderer>();
			SectionMember[]     members         = Object.FindObjectsOfType<SectionMember>();
			Canvas[]            canvases        = Object.FindObjectsOfType<Canvas>();
			
			foreach( var sec in sections ) {
				find_renders(sec, renders);
				find_sections(sec, sections);
				find_members(sec, members);
				find_canvases(sec, canvases);
			}
		}
		
		/// <summary>
		/// Widens every Sections array by one hop: lists are built from the arrays as they were
		/// before the call and assigned only afterwards. With A→B, B→C, C→D, A gains C but not D; a
		/// second call adds D. A section listed by one of its neighbours ends up listing itself.
		/// </summary>
		public static void ExpandSections() {
			Dictionary<Section, List<Section>>   new_secs = new Dictionary<Section, List<Section>>();
			Section[]                       sections    = Object.FindObjectsOfType<Section>();
			
			foreach( var section in sections) {
				List<Section>           list            = new List<Section>(section.Sections);
				new_secs.Add(section, list);
				
				foreach( var innerSec in section.Sections ) {
					foreach( var sec in innerSec.Sections ) {
						if( !list.Contains(sec) ) {
							list.Add(sec);
						}
					}
				}
			}
			
			foreach( var i in new_secs ) {
				i.Key.Sections   = i.Value.ToArray();
			}
		}
		
		static void find_renders(Section sec, Renderer[] all_renders) {
			List<Renderer>      visible         = new List<Renderer>();
			
			Collider[] colliders                = sec.GetComponents<Collider>();
			
			foreach( var collider in colliders) {
				var bounds                      = collider.bounds;
				
				foreach(Renderer render in all_renders) {
					// NameToLayer returns -1 when the layer does not exist, and no object sits on
					// layer -1, so in that case nothing is skipped here.
					if( render.gameObject.layer==LayerMask.NameToLayer("Ignore Sections") ) {
						continue;
					}
					
					if( render.CompareTag("Player") ) {
						continue;
					}
					
					if( render.GetComponent<SectionMember>()!=null ) {
						continue;
					}
					
					if( render is LineRenderer ) {
						continue;
					}
					
					if( render is ParticleRenderer ) {
						continue;
					}
					
					bool            intersects      = true;
					Vector3[]       points          = get_bounds_points(render.bounds);
					
					// A renderer counts only if all eight corners of its bounds lie within the
					// collider's bounds; a renderer inside several of the section's colliders is
					// listed once per collider.
					foreach( var i in points ) {
						intersects                  = intersects && bounds.Contains(i);
					}
					
					if( intersects ) {
						visible.Add(render);
					}
				}
			}
			
			sec.Renderers                   = visible.ToArray();
		}
		
		static void find_sections(Section sec, Section[] all_sections) {
			if( !sec.AutoUpdateNearSesions ) {
				return;
			}

			List<Section>       list        = new List<Section>();
			Collider[] sec_colliders        = sec.GetComponents<Collider>();
			
			foreach( Section section in all_sections ) {
				if( section==sec ) {
					continue;
				}
				
				bool                intersects  = false;
				Collider[] section_colliders= section.GetComponents<Collider>();
				
				foreach( var a in sec_colliders ) {
					foreach( var b in section_colliders ) {
						intersects          = intersects || a.bounds.Intersects( b.bounds);
					}
				}
				
				if( intersects ) {
					list.Add(section);
				}
			}

			// Replaces the array outright, dropping any hand-set entries and the section itself.
			sec.Sections                    = list.ToArray();
		}
		
		static void find_members(Section sec, SectionMember[] members) {
			List<SectionMember>     list        = new List<SectionMember>();
			Collider[] colliders                = sec.GetComponents<Collider>();
			
			foreach( var c in members ) {
				if( c.IgnoreSections ) {
					continue;
				}
				
				// An explicit link overrides position: the member joins only its linked section,
				// wherever it stands, and is otherwise tested by its pivot position alone.
				if( c.LinkToSection!=null ) {
					if( c.LinkToSection==sec ) {
						list.Add(c);
					}
					continue;
				}
				
				foreach( var collider in colliders) {
					if( collider.bounds.Contains(c.transform.position) ) {
						list.Add(c);
					}
				}
			}
			
			sec.Members                     = list.ToArray();
		}
		
		static void find_canvases(Section sec, Canvas[] canvases) {
			List<Canvas>     list           = new List<Canvas>();
			
			Collider[] colliders            = sec.GetComponents<Collider>();

			foreach( var collider in colliders ) {
				Bounds      bounds          = collider.bounds;
	
				foreach( var c in canvases ) {
					// Canvases that carry a SectionMember are left to Members, so they are not
					// toggled twice.
					if( c.GetComponent<SectionMember>()!=null ) {
						continue;
					}
					
					if( bounds.Contains(c.transform.position) ) {
						list.Add(c);
				}
				}
			}
			
			sec.Canvases                    = list.ToArray();
		}
		
		
		static Vector3[] get_bounds_points(Bounds bounds) {
			return new Vector3[] {
				bounds.min,
				bounds.max,
				
				new Vector3(bounds.min.x, bounds.min.y, bounds.max.z),
				new Vector3(bounds.min.x, bounds.max.y, bounds.min.z),
				new Vector3(bounds.max.x, bounds.min.y, bounds.min.z),
				
				new Vector3(bounds.min.x, bounds.max.y, bounds.max.z),
				new Vector3(bounds.max.x, bounds.min.y, bounds.max.z),
				new Vector3(bounds.max.x, bounds.max.y, bounds.min.z),
			};
		}
	}
}
