/*
 * Checks the order logic of Pizza. A recipe lists its needed ingredients, Update places only
 * ingredients that are still needed, a joker takes the first missing ingredient in recipe order,
 * and type names are looked up without regard to case.
 */
using PizzaCommander.Game;
using Xunit;

// The graphics tests share the main window's device and the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PizzaCommander.Tests
{
	public class PizzaTests
	{
		[Fact]
		public void OrderTakesNeededIngredientsAndJokersInRecipeOrder()
		{
			Pizza pizza = new Pizza(Pizza.Type.Salami, 30);
			Assert.Equal(new[] { Pizza.Ingredients.Tomato, Pizza.Ingredients.Cheese, Pizza.Ingredients.Salami }, pizza.IngredientsNeeded.ToArray());
			Assert.Equal(30, pizza.TimeForThisPizza);

			// Salami is needed and gets placed, Ham is not in the recipe, and the second Salami is
			// already on the pizza, so the two calls after the first change nothing. The joker
			// then takes Tomato.
			pizza.Update(Pizza.Ingredients.Salami);
			pizza.Update(Pizza.Ingredients.Ham);
			pizza.Update(Pizza.Ingredients.Salami);
			pizza.Update(Pizza.Ingredients.Joker);
			Assert.Equal(new[] { Pizza.Ingredients.Salami, Pizza.Ingredients.Tomato }, pizza.IngredientsOnPizza.ToArray());
			Assert.False(pizza.Completed);

			// This joker supplies Cheese, the last missing ingredient. The next joker finds
			// nothing to fill, so the count stays at 3.
			pizza.Update(Pizza.Ingredients.Joker);
			pizza.Update(Pizza.Ingredients.Joker);
			Assert.True(pizza.Completed);
			Assert.Equal(3, pizza.IngredientsOnPizza.Count);
			Assert.Equal(7, new Pizza(Pizza.Type.FourSeasons, 30).IngredientsNeeded.Count);
		}

		[Fact]
		public void TypeByNameIgnoresCaseAndFallsBackToMargherita()
		{
			Assert.Equal(Pizza.Type.Hawaii, Pizza.GetPizzaType("hAWAII"));
			Assert.Equal(Pizza.Type.FourSeasons, Pizza.GetPizzaType("FourSeasons"));
			// An unknown name and null both give Margherita.
			Assert.Equal(Pizza.Type.Margherita, Pizza.GetPizzaType("Calzone"));
			Assert.Equal(Pizza.Type.Margherita, Pizza.GetPizzaType(null));
		}

		[Fact]
		public void NamesComeFromTheResourcesAndTheIngredientTable()
		{
			Assert.Equal("Four Seasons", new Pizza(Pizza.Type.FourSeasons, 30).Name);
			Assert.Equal("Margherita", new Pizza(Pizza.Type.Margherita, 30).Name);
			Assert.Equal("Champignons", Pizza.IngredientName(Pizza.Ingredients.Champignon));
			Assert.Equal("Joker", Pizza.IngredientName(Pizza.Ingredients.Joker));
		}
	}
}
