using System;
using System.Collections.Generic;

using Microsoft.DirectX;

using PizzaCommander.Game;
using PizzaCommander.Graphics;
using PizzaCommander.GraphicsScreen;
using PizzaCommander.Helpers;

namespace PizzaCommander
{
	/// <summary>
	/// Start of the program: opens the main window, draws a model once and runs a pizza order.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Time the player has for the pizza of the command line.
		/// </summary>
		private const int PizzaTime = 60;

		/// <summary>
		/// PizzaCommander.exe MODEL PIZZA [INGREDIENT ...]
		/// </summary>
		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("Usage: PizzaCommander.exe MODEL PIZZA [INGREDIENT ...]");
				return 1;
			}
			using (GraphicForm form = new GraphicForm())
			{
				form.Show();

				AnimatedModel model = new AnimatedModel(args[0]);
				Material firstMaterial = model.Valid ? model.FirstMaterial : null;
				Console.WriteLine("Model " + args[0] + " valid: " + model.Valid);
				Console.WriteLine("First material texture: " + (firstMaterial != null && firstMaterial.diffuseTexture != null
					? firstMaterial.diffuseTexture.Filename : "none"));
				if (model.Valid)
					model.Render(Matrix.Identity);
				model.Dispose();

				Pizza pizza = new Pizza(Pizza.GetPizzaType(args[1]), PizzaTime);
				for (int i = 2; i < args.Length; i++)
				{
					bool known = false;
					foreach (Pizza.Ingredients ingredient in EnumHelper.GetEnumerator(typeof(Pizza.Ingredients)))
					{
						if (StringHelper.Compare(args[i], ingredient.ToString()))
						{
							pizza.Update(ingredient);
							known = true;
						}
					}
					if (!known)
						Console.WriteLine("Unknown ingredient: " + args[i]);
				}
				Console.WriteLine("Pizza: " + pizza.Name);
				Console.WriteLine("On the pizza: " + IngredientNames(pizza.IngredientsOnPizza));
				Console.WriteLine("Still needed: " + IngredientNames(pizza.IngredientsNeeded));
				Console.WriteLine("Completed: " + pizza.Completed);
				form.Close();
			}
			return 0;
		}

		/// <summary>
		/// Display names of the ingredients, separated by commas.
		/// </summary>
		private static string IngredientNames(List<Pizza.Ingredients> ingredients)
		{
			return string.Join(", ", ingredients.ConvertAll(Pizza.IngredientName).ToArray());
		}
	}
}
