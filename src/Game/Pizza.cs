using System;
using System.Collections.Generic;
using PizzaCommander.Helpers;

namespace PizzaCommander.Game
{
	/// <summary>
	/// Creates a Pizza and holds all information needed for it.
	/// </summary>
	public class Pizza
	{
		/// <summary>
		/// Get's pizza type by it's pizza name.
		/// </summary>
		/// <param name="pizzaName">Pizza name</param>
		/// <returns>Pizza type</returns>
		public static Type GetPizzaType(string pizzaName)
		{
			int i = 0;
			// The counter assumes the enumerator yields the members in declared order with values
			// 0, 1, 2 and so on. The match is then cast back from that position, not from the
			// member itself.
			foreach (Enum cur in Helpers.EnumHelper.GetEnumerator(typeof(Type)))
			{
				if (Helpers.StringHelper.Compare(pizzaName, cur.ToString()))
					return (Type)i;
				i++;
			}

			// Any name that matches no member falls back to Margherita instead of failing.
			return Type.Margherita;
		}

		#region Types and enums
		private Type pizzaType;
		/// <summary>
		/// Gets the pizza type.
		/// </summary>
		public Type PizzaType
		{
			get { return pizzaType; }
		}

		/// <summary>
		/// Holds all pizza Type's.
		/// </summary>
		public enum Type
		{
			/// <summary>
			/// GetPizzaType turns a position in this list into a value. Reordering these members or
			/// giving them explicit values would make it return the wrong kind.
			/// </summary>
			Margherita,
			Mozzarella,
			Paprika,
			Salami,
			Funghi,
			Ham,
			Cheese,
			Corn,
			Roma,
			Bomba,
			Special,
			Hawaii,
			Vegetable,
			FourSeasons
		}

		/// <summary>
		/// Enum Ingredients
		/// </summary>
		public enum Ingredients
		{
			Tomato,
			Cheese,
			Mozzarella,
			Salami,
			Pineapple,
			Ham,
			Peperoni,
			Champignon,
			Corn,
			Paprika,
			/// <summary>
			/// Joker appears in no recipe. Update treats it as a wildcard and never moves Joker
			/// itself onto a pizza.
			/// </summary>
			Joker
		}
		#endregion
		/// <summary>
		/// Pizzaname
		/// </summary>
		public string Name
		{
			get { return PizzaName(pizzaType); }
		}

		#region Members and Properties
		List<Ingredients> ingredientsNeeded = new List<Ingredients>();
		List<Ingredients> ingredientsOnPizza = new List<Ingredients>();

		private int timeForThisPizza;
		/// <summary>
		/// Gets the time, the player has to bake this pizza.
		/// </summary>
		public int TimeForThisPizza
		{
			get { return timeForThisPizza; }
		}

		/// <summary>
		/// Is this pizza completed?
		/// </summary>
		public bool Completed
		{
			get
			{
				// A pizza is complete as soon as the needed list is empty. A value that matches no
				// case in the constructor starts with an empty list, so it counts as complete at
				// once.
				if (ingredientsNeeded.Count < 1)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Gets the ingredient's that are needed on this pizza.
		/// </summary>
		public List<Ingredients> IngredientsNeeded
		{
			// This returns the live list, not a copy. Changes made through it alter Completed and
			// which ingredient the next Joker fills.
			get { return ingredientsNeeded; }
		}

		/// <summary>
		/// Get's the ingredients that are already on this pizza.
		/// </summary>
		public List<Ingredients> IngredientsOnPizza
		{
			get { return ingredientsOnPizza; }
		}
		#endregion
		#region Constructor
		/// <summary>
		/// Creates a new pizza
		/// </summary>
		/// <param name="type">Pizza type</param>
		/// <param name="setTimeForThisPizza">Time until the pizza must be ready.</param>
		public Pizza(Type type, int setTimeForThisPizza)
		{
			pizzaType = type;
			timeForThisPizza = setTimeForThisPizza;
			// Each case sets both the recipe and its order. The first entry is the one a Joker
			// fills first. FourSeasons needs seven ingredients; every other kind needs two to
			// four.
			switch (type)
			{
				case Type.Margherita:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Cheese);
					break;
				case Type.Mozzarella:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Mozzarella);
					break;
				case Type.Paprika:
					ingredientsNeeded.Add(Ingredients.Paprika);
					ingredientsNeeded.Add(Ingredients.Cheese);
					break;
				case Type.Salami:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Cheese);
					ingredientsNeeded.Add(Ingredients.Salami);
					break;
				case Type.Funghi:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Cheese);
					ingredientsNeeded.Add(Ingredients.Champignon);
					break;
				case Type.Ham:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Mozzarella);
					ingredientsNeeded.Add(Ingredients.Ham);
					break;
				case Type.Cheese:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Cheese);
					ingredientsNeeded.Add(Ingredients.Mozzarella);
					break;
				case Type.Corn:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Cheese);
					ingredientsNeeded.Add(Ingredients.Corn);
					break;
				case Type.Roma:
					ingredientsNeeded.Add(Ingredients.Paprika);
					ingredientsNeeded.Add(Ingredients.Cheese);
					ingredientsNeeded.Add(Ingredients.Ham);
					break;
				case Type.Bomba:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Cheese);
					ingredientsNeeded.Add(Ingredients.Peperoni);
					ingredientsNeeded.Add(Ingredients.Salami);
					break;
				case Type.Special:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Cheese);
					ingredientsNeeded.Add(Ingredients.Mozzarella);
					ingredientsNeeded.Add(Ingredients.Peperoni);
					break;
				case Type.Hawaii:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Cheese);
					ingredientsNeeded.Add(Ingredients.Pineapple);
					ingredientsNeeded.Add(Ingredients.Ham);
					break;
				case Type.Vegetable:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Mozzarella);
					ingredientsNeeded.Add(Ingredients.Corn);
					ingredientsNeeded.Add(Ingredients.Paprika);
					break;
				case Type.FourSeasons:
					ingredientsNeeded.Add(Ingredients.Tomato);
					ingredientsNeeded.Add(Ingredients.Cheese);
					ingredientsNeeded.Add(Ingredients.Ham);
					ingredientsNeeded.Add(Ingredients.Champignon);
					ingredientsNeeded.Add(Ingredients.Paprika);
					ingredientsNeeded.Add(Ingredients.Salami);
					ingredientsNeeded.Add(Ingredients.Peperoni);
					break;
			}
		}
		#endregion

		/// <summary>
		/// Checks if this pizza needs this ingredient. If so remove it from the
		/// ingredients needed list, and add's it to the ingredients on pizza list.
		/// </summary>
		/// <param name="ingredient">ingredient to check</param>
		public void Update(Ingredients ingredient)
		{
			// A Joker fills whichever ingredient sits first in the needed list, so the order of
			// the Add calls in the constructor decides what it supplies. For Salami (Tomato,
			// Cheese, Salami) the first Joker places Tomato, the next places Cheese.
			if (ingredientsNeeded.Count > 0 && ingredient == Ingredients.Joker)
			{
				ingredientsOnPizza.Add(ingredientsNeeded[0]);
				ingredientsNeeded.RemoveAt(0);
			}
			else if (ingredientsNeeded.Contains(ingredient))
			{
				// Remove takes out only the first matching entry. An ingredient that is not
				// needed, or is already on the pizza, leaves both lists unchanged.
				ingredientsNeeded.Remove(ingredient);
				ingredientsOnPizza.Add(ingredient);
			}
		}

		/// <summary>
		/// PizzaType to string
		/// </summary>
		/// <param name="type">PizzaType</param>
		/// <returns>PizzaName</returns>
		private static string PizzaName(Type type)
		{
			switch (type)
			{
				case Type.Margherita:
					return Properties.Texts.PizzaMargharita;
				case Type.Mozzarella:
					return Properties.Texts.PizzaMozzarella;
				case Type.Paprika:
					return Properties.Texts.PizzaPaprika;
				case Type.Salami:
					return Properties.Texts.PizzaSalami;
				case Type.Funghi:
					return Properties.Texts.PizzaFunghi;
				case Type.Ham:
					return Properties.Texts.PizzaHam;
				case Type.Cheese:
					return Properties.Texts.PizzaCheese;
				case Type.Corn:
					return Properties.Texts.PizzaCorn;
				case Type.Roma:
					return Properties.Texts.PizzaRoma;
				case Type.Bomba:
					return Properties.Texts.PizzaBomba;
				case Type.Special:
					return Properties.Texts.PizzaSpecial;
				case Type.Hawaii:
					return Properties.Texts.PizzaHawaii;
				case Type.Vegetable:
					return Properties.Texts.PizzaVegetable;
				case Type.FourSeasons:
					return Properties.Texts.PizzaFourSeasons;
			}
			// Reached only for a value outside the declared members, such as a cast integer.
			return "NOTHING";
		}

		/// <summary>
		/// Ingridient to string
		/// </summary>
		/// <param name="ingredient">Ingredient</param>
		/// <returns>Ingredient in string</returns>
		public static string IngredientName(Ingredients ingredient)
		{
			switch (ingredient)
			{
				case Ingredients.Tomato:
					return "Tomato";
				case Ingredients.Cheese:
					return "Cheese";
				case Ingredients.Mozzarella:
					return "Mozzarella";
				case Ingredients.Salami:
					return "Salami";
				case Ingredients.Pineapple:
					return "Pineapple";
				case Ingredients.Ham:
					return "Ham";
				case Ingredients.Peperoni:
					return "Peperoni";
				case Ingredients.Champignon:
					// The display text is plural here, while the member name is singular.
					return "Champignons";
				case Ingredients.Corn:
					return "Corn";
				case Ingredients.Paprika:
					return "Paprika";
				case Ingredients.Joker:
					return "Joker";
			}
			// Reached only for a value outside the declared members.
			return "NOTHING";
		}
	}
}
